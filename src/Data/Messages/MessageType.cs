/*
 * String constants for the message type values. Base messages compare their type against these;
 * for example, challenges open only for CLAN_WAR_CHALLENGE, and rejections react only to
 * CLAN_WAR_CHALLENGE_REJECTED.
 */
namespace Data.Messages
{
    public class MessageType
    {
        public const string ATTACK = "attack";
        public const string MANA_GIFT = "mana_gift";

        /// <summary>
        /// The right-hand strings must match the server values exactly, since checks compare them
        /// with ==.
        /// </summary>
        public const string CLAN_NEW_MEMBER       = "clan_new_member";
        public const string CLAN_JOIN_REQUEST     = "clan_join_request";
        public const string CLAN_MEMBER_LEAVE     = "clan_member_leave";
        public const string CLAN_MEMBER_SET_ROLE  = "clan_member_set_role";
        public const string CLAN_KICK             = "clan_member_kick";
        public const string CLAN_INVITE           = "clan_invite";
        
        /// <summary>
        /// The _a, _b and _ab suffixed variants are distinct values. The checks in the challenge
        /// and rejection messages only match the unsuffixed constants.
        /// </summary>
        public const string CLAN_WAR_CHALLENGE               = "clan_war_challenge";
        public const string CLAN_WAR_CHALLENGE_A             = "clan_war_challenge_a";
        public const string CLAN_WAR_CHALLENGE_B             = "clan_war_challenge_b";
        public const string CLAN_WAR_CHALLENGE_ACCEPTED      = "clan_war_challenge_accepted";
        public const string CLAN_WAR_CHALLENGE_ACCEPTED_AB   = "clan_war_challenge_accepted_ab";
        public const string CLAN_WAR_CHALLENGE_REJECTED      = "clan_war_challenge_rejected";
        public const string CLAN_WAR_CHALLENGE_REJECTED_A    = "clan_war_challenge_rejected_a";
        public const string CLAN_WAR_CHALLENGE_REJECTED_B    = "clan_war_challenge_rejected_b";
        public const string CLAN_WAR_STARTED                 = "clan_war_start";
        public const string CLAN_WAR_FINISHED                = "clan_war_finish";
        public const string CLAN_WAR_TIMEOUT                 = "clan_war_timeout";
        public const string CLAN_WAR_UPDATED                 = "clan_war_update";
    }
}
