/*
 * Adds one for each mana send. The event has no filter, so every call counts and returns true.
 */
namespace Missions
{
    public class MissionRequirementSendMana : MissionRequirement
    {
        public const string TYPE_STR = "sendMana";

        #region public methods
        public MissionRequirementSendMana(MissionRequirement.Attrs attrs)
            : base(attrs)
        {
        }

        public bool onManaSent()
        {
            count++;
            return true;
        }
        #endregion
    }
}
