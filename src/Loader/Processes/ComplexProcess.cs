/*
 * Runs queued child processes one at a time inside a parent process, driven from the parent's
 * OnUpdate. On each tick it dequeues the next child when none is active, starts it, and updates
 * it. A child error fails the parent, and a finished child triggers AfterSubProcessDone and is
 * cleared. Once the queue is empty and no child is active, the parent completes.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace Loader.Processes
{
	public abstract class ComplexProcess : Process
	{
		[NotNull] private readonly Queue<Process> _processes;
		protected Process CurrentProcess { get; private set; }

		protected ComplexProcess():base(1f)
		{
			_processes = new Queue<Process>();
		}

		public void AddProcess(Process process)
		{
			_processes.Enqueue(process);
		}

		public override void OnUpdate()
		{
			if (CurrentProcess == null)
			{
				if (_processes.Count == 0)
				{
					Done();
					return;
				}
				else
				{
					CurrentProcess = _processes.Dequeue();
					BeforeSubProcessStarted(CurrentProcess);

				}
			}
			// Start and Update can both run in the same tick, and a child that finishes during
			// Start or Update is handled on that same tick.
			if (CurrentProcess.State == ProcessState.Initial)
			{
				CurrentProcess.Start();
			}

			if (CurrentProcess.State == ProcessState.Started)
			{
				CurrentProcess.Update();
			}

			if (CurrentProcess.State == ProcessState.Error)
			{
				Error();
			}else if (CurrentProcess.State == ProcessState.Done)
			{
				AfterSubProcessDone(CurrentProcess);
				CurrentProcess = null;
			}
		}

		/// <summary>
		/// The sum covers only children still in the queue. The current child has already been
		/// dequeued, so it is excluded.
		/// </summary>
		public override float Weight
		{
			get
			{
				return _processes.Sum(process => process.Weight);
			}
		}

		public virtual void BeforeSubProcessStarted(Process process)
		{
		}


		public virtual void AfterSubProcessDone(Process process)
		{
		}

		public override float progressCheckDelay
		{
			get
			{
				return CurrentProcess == null ? 0f : CurrentProcess.progressCheckDelay;
			}
		}
	}
}
