/*
 * Reads the fields shared by the attack message kinds from the server object and, for a revenge,
 * retypes the message.
 */
using LitJson;
using Utils.JSON;

namespace Data.Messages
{
    /// <summary>
    /// A battle fought against the player's village: the attacker (uid, title), the battle id for
    /// the replay and what the attacker took. A revenge is typed "revenge" instead of "attack".
    /// </summary>
    public abstract class AbstractAttackMessage : AbstractMessage
    {
        /// <summary>
        /// Read from "revenge"; the revenge property returns it unless a subclass overrides it.
        /// </summary>
        private readonly bool _revenge;

        public string uid { get; private set; }

        public string title { get; private set; }

        public string battle { get; private set; }

        public int stars { get; private set; }

        public int percents { get; private set; }

        public int morale { get; private set; }

        /// <summary>
        /// Resource amounts are read as long, unlike the int star, percent and morale fields.
        /// </summary>
        public long coins { get; private set; }

        public long food { get; private set; }

        public long opals { get; private set; }

        public bool canRevenge { get; private set; }

        public virtual bool revenge
        {
            get { return _revenge; }
        }

        protected AbstractAttackMessage(JsonData obj, string group) : base(obj, group)
        {
            uid = JSONHelper.GetStringParamAuto(obj, "uid");
            title = JSONHelper.GetStringParamAuto(obj, "title");
            battle = JSONHelper.GetStringParamAuto(obj, "battle");
            stars = JSONHelper.GetIntParamAuto(obj, "stars");
            percents = JSONHelper.GetIntParamAuto(obj, "percents");
            morale = JSONHelper.GetIntParamAuto(obj, "morale");
            coins = JSONHelper.GetLongParamAuto(obj, "coins");
            food = JSONHelper.GetLongParamAuto(obj, "food");
            opals = JSONHelper.GetLongParamAuto(obj, "opals");
            canRevenge = JSONHelper.GetBoolParam(obj, "can_revenge");
            _revenge = JSONHelper.GetBoolParam(obj, "revenge");

            // Reads the virtual property, so a subclass override decides here. Its result replaces
            // the "t" type the base constructor read.
            if (revenge)
            {
                type = "revenge";
            }
        }
    }
}
