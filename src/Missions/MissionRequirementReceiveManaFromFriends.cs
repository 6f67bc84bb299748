/*
 * Adds one for each mana gift received from friends. The event carries no data, so every call
 * counts and returns true.
 */
namespace Missions
{
    public class MissionRequirementReceiveManaFromFriends : MissionRequirement
    {
        public const string TYPE_STR = "receiveManaFromFriends";

        #region public methods
        public MissionRequirementReceiveManaFromFriends(MissionRequirement.Attrs attrs)
            : base(attrs)
        {
        }

        public bool onManaReceived()
        {
            count++;
            return true;
        }
        #endregion
    }
}
