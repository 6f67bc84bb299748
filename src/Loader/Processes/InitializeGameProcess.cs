/*
 * Runs the startup sequence as a ComplexProcess in a fixed order: network, sprites unless
 * restarting, library, missions, friends, world map, then player data. It raises events with
 * weighted overall progress and with each child's name. It sets the network update delay to 0.2
 * while loading and to 1.6 when done. On completion it passes the player data loaded by the last
 * child to OnLoadComplete.
 */
namespace Loader.Processes
{
	public class InitializeGameProcess:ComplexProcess
	{
		public delegate void ProgressUpdateEvent(float progress);
		public delegate void ProgressTitleUpdatedEvent(string title);
		public delegate void LoadCompleteEvent(Data.PlayerResponseData data);
		public delegate void LoadErrorEvent();


		public event ProgressUpdateEvent OnProgressUpdated;
		public event ProgressTitleUpdatedEvent OnProgressTitleUpdated;
		public event LoadCompleteEvent OnLoadComplete;
		public event LoadErrorEvent OnLoadError;
		private readonly PlayerDataLoadProcess _playerDataLoadProcess;
		private float _progress;
		private float _completedWeight;

		public InitializeGameProcess(bool restart)
		{
			AddProcess(new InitializeNetworkProcess());
			// The if has no braces, so only the sprite step depends on restart and the steps below
			// are always added.
			if (!restart)
				AddProcess(new InitializeSpritesProcess());

				AddProcess(new InitializeLibraryProcess());
				AddProcess(new InitializeMissionsProcess());
				AddProcess(new FriendsListLoadProcess());
				AddProcess(new WorldMapLoadProcess());
				AddProcess(_playerDataLoadProcess = new PlayerDataLoadProcess());

		}
		/// <summary>
		/// Example with every weight 1: two children done, the current one at progress 0.5, and
		/// four still queued gives (2 + 0.5) / (2 + 1 + 4) ≈ 0.36.
		/// </summary>
		private void UpdateProgress()
		{
			// Weight counts only the children still queued. It shrinks as children finish, so the
			// completed and current weights are added back to get the total weight.
			_progress = (_completedWeight + (CurrentProcess == null ? 0 : CurrentProcess.Weight*CurrentProcess.Progress))/(_completedWeight + (CurrentProcess == null ? 0 : CurrentProcess.Weight) + Weight);
			if (OnProgressUpdated != null)
			{
				OnProgressUpdated(_progress);
			}
		}


		public override void OnStart()
		{
			Singleton<GameNetwork>.Instance.SetDelayBetweenUpdates(0.2f);
			_completedWeight = 0;
			UpdateProgress();
			base.OnStart();
		}

		public override void OnUpdate()
		{
			UpdateProgress();
			base.OnUpdate();
		}

		public override void OnDone()
		{
			base.OnDone();
			Singleton<GameNetwork>.Instance.SetDelayBetweenUpdates(1.6f);
			if (OnLoadComplete != null)
			{
				OnLoadComplete(_playerDataLoadProcess.data);
			}
		}

		/// <summary>
		/// This path only raises OnLoadError. It doesn't change the network update delay the way
		/// OnDone does.
		/// </summary>
		public override void OnError()
		{
			if (OnLoadError != null)
				OnLoadError();
		}

		public override void BeforeSubProcessStarted(Process process)
		{
			if (OnProgressTitleUpdated != null)
			{
				OnProgressTitleUpdated(process.Name);
			}
		}

		/// <summary>
		/// The finished child's weight is stored here because once it leaves the queue, Weight no
		/// longer counts it.
		/// </summary>
		public override void AfterSubProcessDone(Process process)
		{
			_completedWeight += process.Weight;
		}

	}
}
