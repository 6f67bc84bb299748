/*
 * Feeds server-shaped JSON to the game's own parsers and checks what comes out. MessageManager's
 * factory must pick a message class, group and type string from each record. ClanWarData must
 * derive its state flags, battle rows, points and progress from a war record. Both helpers swap
 * single quotes for double quotes so the JSON can be written inline; the war helper also turns
 * backticks into escaped quotes for battles sent as strings. GlobalParams.DEBUG_PLAYER_ID sets
 * whose side the viewer checks are judged from.
 */
using System;
using System.Linq;
using Clans;
using Data.Messages;
using LitJson;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// Inbox messages as the server sends them (protocol.md 4.7), parsed through MessageManager's own
    /// factory, and a clan war's state and battles from its data (protocol.md 4.8).
    /// </summary>
    [Collection("UnityRunner")]
    public class MessagesClansTests
    {
        private static AbstractMessage Parse(string json)
        {
            return MessageManager.CreateMessageFromObj(JsonMapper.ToObject(json.Replace('\'', '"')));
        }

        /// <summary>
        /// Most rows are decided by 't' alone, but 'attack' splits further: with 'war' empty,
        /// 'revenge' true gives RevengeMessage with type 'revenge'; with 'war' set, it gives
        /// ClanWarAttackMessage. clan_join_request reuses ClanNewMemberMessage but keeps its own
        /// type string.
        /// </summary>
        [Theory]
        [InlineData("{'t':'attack','revenge':false,'war':''}", typeof(AttackMessage), "common", "attack")]
        [InlineData("{'t':'attack','revenge':true,'war':''}", typeof(RevengeMessage), "common", "revenge")]
        [InlineData("{'t':'attack','revenge':false,'war':'w1'}", typeof(ClanWarAttackMessage), "common", "attack")]
        [InlineData("{'t':'mana_gift','uid':'5'}", typeof(ManaGiftMessage), "common", "mana_gift")]
        [InlineData("{'t':'clan_join_request','uid':'5'}", typeof(ClanNewMemberMessage), "clan", "clan_join_request")]
        [InlineData("{'t':'clan_new_member','uid':'5'}", typeof(ClanNewMemberMessage), "clan", "clan_new_member")]
        [InlineData("{'t':'clan_member_leave','uid':'5'}", typeof(ClanMemberLeaveMessage), "clan", "clan_member_leave")]
        [InlineData("{'t':'clan_member_set_role','role':'coleader'}", typeof(ClanSetRoleMessage), "clan", "clan_member_set_role")]
        [InlineData("{'t':'clan_member_kick'}", typeof(ClanMemberKickMessage), "clan", "clan_member_kick")]
        [InlineData("{'t':'clan_invite','clan_id':'7'}", typeof(ClanInviteMessage), "clan", "clan_invite")]
        [InlineData("{'t':'clan_war_challenge_b','war':'w1'}", typeof(ClanWarChallengeMessage), "clan", "clan_war_challenge_b")]
        [InlineData("{'t':'clan_war_challenge_accepted_ab','war':'w1'}", typeof(ClanWarAcceptedMessage), "clan", "clan_war_challenge_accepted_ab")]
        [InlineData("{'t':'clan_war_challenge_rejected_a'}", typeof(ClanWarRejectedMessage), "clan", "clan_war_challenge_rejected_a")]
        [InlineData("{'t':'clan_war_start','time_for_war':3600}", typeof(ClanWarStartMessage), "clan", "clan_war_start")]
        [InlineData("{'t':'clan_war_timeout'}", typeof(ClanWarTimeoutMessage), "clan", "clan_war_timeout")]
        [InlineData("{'t':'clan_war_finish','war':'w1'}", typeof(ClanWarFinishedMessage), "clan", "clan_war_finish")]
        [InlineData("{'t':'clan_war_update','war':'w1'}", typeof(ClanWarUpdatedMessage), "clan", "clan_war_update")]
        public void EachMessageKindGetsItsClassGroupAndType(string json, Type expected, string group, string type)
        {
            AbstractMessage message = Parse(json);

            Assert.IsType(expected, message);
            Assert.Equal(group, message.group);
            Assert.Equal(type, message.type);
        }

        [Fact]
        public void UnknownOrUntypedMessagesAreIgnored()
        {
            // Neither an unknown 't' value nor a record without 't' throws; the factory returns
            // null for both.
            Assert.Null(Parse("{'t':'something_new'}"));
            Assert.Null(Parse("{'time':1}"));
        }

        /// <summary>
        /// A war in its 'war' state between clans 7 and 9, with two members each; its one battle is
        /// a JSON string inside the array, with backticks where CreateWar puts escaped quotes.
        /// </summary>
        private const string War =
            "{'id':'w1','state':'war','clan_a':'7','clan_b':'9','points_a':2,'points_b':0,'progress_a':1,'progress_b':0,"
            + "'morale_change_a':5,'morale_change_b':-5,'num_members':2,'time_challenge':100,'time_for_preparations':3600,"
            + "'time_for_war':7200,'time_start':4000,'time_response':300,"
            + "'members_a':[{'id':'a1','title':'Ann','level':5,'morale':10,'clan_role':'leader'},{'id':'a2','title':'Abe','level':4,'morale':9,'clan_role':'member'}],"
            + "'members_b':[{'id':'b1','title':'Bob','level':6,'morale':11,'clan_role':'leader'},{'id':'b2','title':'Ben','level':3,'morale':8,'clan_role':'member'}],"
            + "'battles':['{`clan_id`:`7`,`user_id_a`:`a1`,`user_id_b`:`b1`,`stars`:2,`percents`:70}']}";

        private static ClanWarData CreateWar(string json)
        {
            // Single quotes become plain quotes for the outer JSON, while backticks become
            // backslash-quote, so a battle stored as a string keeps its inner quotes escaped; a
            // plain quote there would end the outer string early.
            return ClanWarData.createFromObject(JsonMapper.ToObject(json.Replace('\'', '"').Replace("`", "\\\"")));
        }

        [Fact]
        public void ClanWarStateAndNumbersComeFromItsData()
        {
            ClanWarData war = CreateWar(War);

            Assert.True(war.isStateWar() && war.isWarAccepted());
            Assert.False(war.isStateChallenge() || war.isStatePreparation());

            // A record holding only 'state' is enough for the flags: 'challenge' is not yet
            // accepted, while 'preparation' already counts as accepted.
            Assert.True(CreateWar("{'state':'challenge'}").isStateChallenge());
            Assert.False(CreateWar("{'state':'challenge'}").isWarAccepted());
            Assert.True(CreateWar("{'state':'preparation'}").isWarAccepted());

            war.reject();
            Assert.False(war.isStateWar() || war.isWarAccepted() || war.isStateChallenge());
        }

        /// <summary>
        /// Rows pair members by position, a1 with b1 and a2 with b2; only a battle the record holds
        /// turns on statistics and stars, on the row of its user_id_a.
        /// </summary>
        [Fact]
        public void ClanWarBattlesPairMembersAndFollowUpdates()
        {
            ClanWarData war = CreateWar(War);

            // One row per war member: a1 fought b1; a2, b1 and b2 still face their counterpart.
            Assert.Equal(new[] { "a1:b1:True:2", "a2:b2:False:0", "b1:a1:False:0", "b2:a2:False:0" },
                war.getBattles().Select(b => b.leftMember.id + ":" + b.rightMember.id + ":" + b.enableStatistics + ":" + b.stars));

            // a1 is a member who has fought, b2 is a member who has not, and zz is in neither
            // clan.
            GlobalParams.DEBUG_PLAYER_ID = "a1";
            Assert.True(war.isViewerInWar());
            Assert.True(war.isAlreadyBattle());
            GlobalParams.DEBUG_PLAYER_ID = "b2";
            Assert.True(war.isViewerInWar());
            Assert.False(war.isAlreadyBattle());
            GlobalParams.DEBUG_PLAYER_ID = "zz";
            Assert.False(war.isViewerInWar());

            // Clan 9 attacks: b2 beats a2 with 3 stars at 100 percent. It is applied twice below,
            // and the second copy must change nothing.
            var update = (ClanWarUpdatedMessage)Parse("{'t':'clan_war_update','war':'w1','clan_id_a':'9','clan_id_b':'7',"
                + "'user_id_a':'b2','user_id_b':'a2','title_a':'Ben','title_b':'Abe','battle_id':'x','stars':3,'percents':100}");
            war.updateBattlesFromMessage(update);
            war.updateBattlesFromMessage(update);

            // Only clan B moves: points 0 + 3 stars = 3 and progress 0 + 1 = 1, while A keeps 2
            // and 1 from the record. A double count would give 6 and 2.
            Assert.Equal(new[] { 2, 3, 1, 1 }, new[] { war.getClanAPoints(), war.getClanBPoints(), war.getClanAProgress(), war.getClanBProgress() });
            ClanBattleData fought = war.getBattles().Single(b => b.leftMember.id == "b2");
            Assert.Equal("a2:True:3:100", fought.rightMember.id + ":" + fought.enableStatistics + ":" + fought.stars + ":" + fought.percents);
            // The raw list grows from one record to two, not three, so the repeated update is not
            // stored again.
            Assert.Equal(2, war.getBattlesRaw().Count);
        }

        [Fact]
        public void ClanWarBattlesMayComeAsAnObjectOfRecords()
        {
            // Here 'battles' is an object keyed by id, its record is an object rather than a
            // string, and there are no member lists.
            ClanWarData war = CreateWar("{'state':'war','clan_a':'7','clan_b':'9','battles':{'1':{'clan_id':'9','user_id_a':'b1','user_id_b':'a1','stars':1,'percents':30}}}");

            Assert.True(war.getBattlesRaw().IsArray);
            // With no members to pair, the only row comes from the record itself, with b1 on the
            // left and a1 on the right.
            ClanBattleData battle = war.getBattles().Single();
            Assert.Equal("b1:a1:1:30", battle.leftMember.id + ":" + battle.rightMember.id + ":" + battle.stars + ":" + battle.percents);
        }
    }
}
