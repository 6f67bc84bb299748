namespace Tutorial
{
    /// <summary>
    /// Works out the tutorial phase from the player's progress, so a reload resumes where the
    /// player left off: battle on location "1" won, village named, missions "1" and "2" finished,
    /// battle on location "2" won. Winning location "2" alone finishes the tutorial. The intro is
    /// shown once per session before the first battle, and the second battle is entered only from
    /// the pre-battle home phase once the army holds units.
    /// </summary>
    public class TutorialController
    {
        public enum Phase
        {
            Intro,
            Battle1,
            RenameVillage,
            Mission1,
            Mission2,
            PreBattle2,
            Battle2,
            Finished
        }

        public const string Battle1LocationId = "1";
        public const string Battle2LocationId = "2";
        public const string Mission1Id = "1";
        public const string Mission2Id = "2";

        private readonly IArmyManager _army;
        private bool _switched;

        public TutorialController(IArmyManager army)
        {
            _army = army;
            phase = Phase.Intro;
            _switched = false;
        }

        public Phase phase { get; private set; }

        /// <summary>
        /// Moves to the phase the progress calls for. A phase whose goal is not met yet is kept.
        /// </summary>
        public void SwitchPhase()
        {
            Phase next = PhaseByProgress();
            if (next == Phase.Battle1 && !_switched)
            {
                next = Phase.Intro;
            }
            else if (next == Phase.Battle2 && (phase != Phase.PreBattle2 || _army.weight <= 0))
            {
                // After the missions and after a lost second battle, home first guides the
                // player to an army and to the attack.
                next = Phase.PreBattle2;
            }
            _switched = true;
            phase = next;
        }

        private Phase PhaseByProgress()
        {
            if (IsLocationCompleted(Battle2LocationId))
            {
                return Phase.Finished;
            }
            if (!IsLocationCompleted(Battle1LocationId))
            {
                return Phase.Battle1;
            }
            if (string.IsNullOrEmpty(Player.instance.villageTitle))
            {
                return Phase.RenameVillage;
            }
            if (!Game.missions.IsMissionFinished(Mission1Id))
            {
                return Phase.Mission1;
            }
            if (!Game.missions.IsMissionFinished(Mission2Id))
            {
                return Phase.Mission2;
            }
            return Phase.Battle2;
        }

        private static bool IsLocationCompleted(string id)
        {
            WorldMapItem.State state = WorldMap.instance.GetStateOfLocationById(id);
            return state == WorldMapItem.State.Completed || state == WorldMapItem.State.CompletedFinal;
        }
    }
}
