// Stands in for the game's server on 127.0.0.1: the HTTP API (POST, form fields "data" = JSON list of packets
// and "sig"; answer {"response":[one object per packet]}), the content XML the loaders GET by path, and the clan
// chat WebSocket. Runs in-process (tests, example) or on its own (Program.Main).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LitJson;
using WebSocketSharp.Server;

namespace GameServer
{
    public sealed class StandInServer
    {
        private readonly HttpListener _http;
        private readonly WebSocketServer _chat;
        private readonly Thread _thread;

        private StandInServer(int port)
        {
            string dir = Path.Combine(Path.GetDirectoryName(typeof(StandInServer).Assembly.Location), "Content");
            World = new World(new ContentStore(dir));
            Port = port == 0 ? FreePort() : port;
            ChatPort = FreePort();
            _http = new HttpListener();
            _http.Prefixes.Add(BaseUrl + "/");
            _http.Start();
            _chat = new WebSocketServer(IPAddress.Loopback, ChatPort);
            _chat.AddWebSocketService<ChatBehavior>("/", b => b.World = World);
            _chat.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "GameServer" };
            _thread.Start();
        }

        /// <summary>Starts the stand-in on 127.0.0.1 (port 0 = a free port).</summary>
        public static StandInServer Start(int port = 0)
        {
            return new StandInServer(port);
        }

        public int Port { get; private set; }
        public int ChatPort { get; private set; }

        public string BaseUrl
        {
            get { return "http://127.0.0.1:" + Port; }
        }

        /// <summary>The chat address; the client appends "?network=...&amp;session=...".</summary>
        public string ChatUrl
        {
            get { return "ws://127.0.0.1:" + ChatPort + "/"; }
        }

        /// <summary>All state; lock World.Lock while reading or changing it from a test.</summary>
        public World World { get; private set; }

        public object Lock
        {
            get { return World.Lock; }
        }

        /// <summary>Every packet the client sent, in order (a copy).</summary>
        public IReadOnlyList<ReceivedPacket> Received
        {
            get { lock (World.Lock) return World.Received.ToList(); }
        }

        public IReadOnlyList<ReceivedPacket> ReceivedOf(string method)
        {
            lock (World.Lock) return World.Received.Where(r => r.Method == method).ToList();
        }

        public PlayerState Player(string id)
        {
            lock (World.Lock)
            {
                PlayerState p;
                return World.Players.TryGetValue(id, out p) ? p : null;
            }
        }

        /// <summary>Acts as a player (e.g. a bot accepting a clan war): runs one API method with string fields "key", "value", ...</summary>
        public JsonData Act(string playerId, string method, params string[] fields)
        {
            var packet = World.Obj("method", method);
            for (int i = 0; i + 1 < fields.Length; i += 2) packet[fields[i]] = fields[i + 1];
            lock (World.Lock) return World.Dispatch(World.Players[playerId], method, packet);
        }

        public void Stop()
        {
            try
            {
                _http.Stop();
                _http.Close();
            }
            catch (ObjectDisposedException)
            {
            }
            _chat.Stop();
        }

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private void Serve()
        {
            while (_http.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = _http.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(ctx);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("GameServer: " + e);
                    try
                    {
                        ctx.Response.StatusCode = 500;
                        ctx.Response.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private void Answer(HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;
            byte[] body;
            string type = "application/json";
            if (req.HttpMethod == "POST")
            {
                string raw;
                using (var reader = new StreamReader(req.InputStream, Encoding.UTF8)) raw = reader.ReadToEnd();
                Dictionary<string, string> form = ParseForm(raw, req.ContentType);
                string data;
                JsonData reply = World.Arr();
                if (form.TryGetValue("data", out data))
                {
                    JsonData packets = JsonMapper.ToObject(data);
                    for (int i = 0; i < packets.Count; i++) reply.Add(HandleOne(packets[i]));
                }
                body = Encoding.UTF8.GetBytes(World.Obj("response", reply).ToJson());
            }
            else
            {
                body = World.Content.FileForPath(req.Url.AbsolutePath);
                type = "text/xml; charset=utf-8";
                if (body == null)
                {
                    ctx.Response.StatusCode = 404;
                    body = new byte[0];
                }
            }
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }

        private JsonData HandleOne(JsonData packet)
        {
            lock (World.Lock)
            {
                try
                {
                    return World.Handle(packet);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("GameServer: " + World.S(packet, "method") + ": " + e.Message);
                    return World.Obj("error", World.Obj("message", e.Message, "code", "500"));
                }
            }
        }

        /// <summary>Reads url-encoded or multipart form fields.</summary>
        private static Dictionary<string, string> ParseForm(string raw, string contentType)
        {
            var form = new Dictionary<string, string>();
            contentType = contentType ?? string.Empty;
            if (contentType.StartsWith("multipart/form-data"))
            {
                string boundary = "--" + contentType.Substring(contentType.IndexOf("boundary=") + 9).Trim('"');
                foreach (string part in raw.Split(new[] { boundary }, StringSplitOptions.None))
                {
                    int nameAt = part.IndexOf("name=\"");
                    int bodyAt = part.IndexOf("\r\n\r\n");
                    if (nameAt < 0 || bodyAt < 0) continue;
                    string name = part.Substring(nameAt + 6, part.IndexOf('"', nameAt + 6) - nameAt - 6);
                    string value = part.Substring(bodyAt + 4);
                    form[name] = value.EndsWith("\r\n") ? value.Substring(0, value.Length - 2) : value;
                }
                return form;
            }
            foreach (string pair in raw.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0) form[WebUtility.UrlDecode(pair.Substring(0, eq))] = WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return form;
        }
    }
}
