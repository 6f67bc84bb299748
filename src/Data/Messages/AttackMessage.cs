using LitJson;

namespace Data.Messages
{
    /// <summary>
    /// A plain raid on the player's village, filed in the common group; it can be replayed and,
    /// when the server allows, revenged.
    /// </summary>
    public class AttackMessage : AbstractAttackMessage
    {
        public AttackMessage(JsonData obj) : base(obj, MessageGroup.COMMON)
        {
        }
    }
}
