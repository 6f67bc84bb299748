using System;

namespace Assets.Scripts.Simulation.Abstract
{
    /// <summary>
    /// Home mediator: the simulator listens to these requests to leave home for another scene.
    /// </summary>
    public interface IHomeMediator : IMediator
    {
        event Action OnRequestStartBattleWithRandomRival;
        event Action<string> OnRequestStartBattleRevenge;
        event Action OnRequestStartBattleClanWar;
        event Action<WorldMapItem> OnRequestStartBattleMission;
        event Action<global::Data.Messages.AttackMessage> OnRequestStartBattleReplay;
        event Action<global::Clans.ClanMember> OnRequestStartVisitFriend;
    }
}
