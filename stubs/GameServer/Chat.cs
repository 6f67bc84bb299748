// Stands in for the game's clan chat server: a WebSocket endpoint on 127.0.0.1. The client connects to
// "?network=<id>&session=<sessionId>"; the session names the player and so the clan. After connecting the
// clan's history is sent; each text frame a member sends goes to every connected member of the clan, as a
// JSON array of {"text","network","userId","clanId","title","type"}.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace GameServer
{
    public sealed class ChatBehavior : WebSocketBehavior
    {
        private World _world;
        private string _playerId, _network;
        private bool _ready;

        public World World
        {
            set { _world = value; }
        }

        private string ClanId
        {
            get
            {
                PlayerState p;
                return _playerId != null && _world.Players.TryGetValue(_playerId, out p) ? p.ClanId : null;
            }
        }

        protected override void OnOpen()
        {
            lock (_world.Lock)
            {
                PlayerState p = _world.PlayerBySession(Context.QueryString["session"]);
                _network = Context.QueryString["network"] ?? string.Empty;
                _playerId = p == null ? null : p.Id;
            }
            // The history goes out a moment later: WebSocketSharp's client raises a message that arrives
            // while Connect() is still opening through Delegate.BeginInvoke, which .NET does not support.
            Task.Delay(250).ContinueWith(t =>
            {
                string history;
                lock (_world.Lock)
                {
                    PlayerState p = _playerId == null ? null : _world.Players[_playerId];
                    ClanState c = p == null || p.ClanId == null ? null : _world.Clans[p.ClanId];
                    history = c != null ? World.Arr(c.Chat.ToArray()).ToJson()
                        : World.Arr(World.Obj("text", p == null ? "Unknown session" : "You are not in a clan", "type", "info")).ToJson();
                    _ready = true;
                }
                if (State == WebSocketState.Open) Send(history);
            });
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            string frame;
            var targets = new List<string>();
            lock (_world.Lock)
            {
                PlayerState p;
                if (!e.IsText || _playerId == null || !_world.Players.TryGetValue(_playerId, out p) || p.ClanId == null) return;
                frame = World.Arr(_world.ChatLine(_world.Clans[p.ClanId], p, _network, e.Data, "message")).ToJson();
                foreach (ChatBehavior member in Sessions.Sessions.OfType<ChatBehavior>())
                {
                    if (member._ready && member.ClanId == p.ClanId) targets.Add(member.ID);
                }
            }
            foreach (string id in targets)
            {
                try
                {
                    Sessions.SendTo(frame, id);
                }
                catch (System.Exception)
                {
                    // The member left meanwhile.
                }
            }
        }
    }
}
