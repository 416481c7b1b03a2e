// Stand-in for the game's server: plain HTTP on 127.0.0.1 (on the port it is given; 0 picks a free one), players
// kept in memory (and, given a data folder, saved there after each call and read back when it starts), starting data
// from seed.json. Every call is a JSON body in and {"result": …} or {"err": …} out;
// the player's pending pushes ride along in "async" ([{"to": subsystem class, "message", "payload"}]).
// Routes are methods marked [Route] in the partial files beside this one (one method a route); the login reply
// gathers the methods marked [LoginData] (one method a key).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace SparxServer
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RouteAttribute : Attribute
    {
        public readonly string Method;
        public readonly string Path;

        public RouteAttribute(string method, string path)
        {
            Method = method;
            Path = path;
        }

        // Answered without a session (the login itself).
        public bool Anonymous { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class LoginDataAttribute : Attribute
    {
        public readonly string Key;

        public LoginDataAttribute(string key) { Key = key; }
    }

    // The server says no: the call gets {"err": message}.
    public sealed class Refusal : Exception
    {
        public Refusal(string message) : base(message) { }
    }

    public sealed class Call
    {
        public Player Player;
        public JsonObject Data;

        public string String(string key)
        {
            JsonNode node = Data[key];
            return node == null ? null : node.GetValueKind() == System.Text.Json.JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
        }

        public string Required(string key)
        {
            string value = String(key);
            if (string.IsNullOrEmpty(value)) throw new Refusal("missing " + key);
            return value;
        }

        public double Number(string key, double defaultValue)
        {
            JsonNode node = Data[key];
            return node == null ? defaultValue : node.GetValueKind() == System.Text.Json.JsonValueKind.String ? double.Parse(node.GetValue<string>(), System.Globalization.CultureInfo.InvariantCulture) : node.GetValue<double>();
        }

        public bool Bool(string key, bool defaultValue)
        {
            JsonNode node = Data[key];
            return node == null ? defaultValue : node.GetValue<bool>();
        }
    }

    public sealed partial class Server : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly Dictionary<string, MethodInfo> _routes = new Dictionary<string, MethodInfo>();
        readonly List<KeyValuePair<string, MethodInfo>> _loginData = new List<KeyValuePair<string, MethodInfo>>();
        readonly List<Player> _players = new List<Player>();
        readonly object _lock = new object();
        // Where the players are saved; null: in memory only.
        readonly string _playersFile;

        public readonly JsonObject Seed;
        public int Port { get; private set; }

        // Where each answered call is written ("POST /path → status"), if set.
        public TextWriter Log { get; set; }
        public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }

        public Server(int port, string dataFolder = null)
        {
            using (Stream stream = typeof(Server).Assembly.GetManifestResourceStream("SparxServer.seed.json"))
            {
                Seed = JsonNode.Parse(stream).AsObject();
            }
            foreach (MethodInfo method in typeof(Server).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                RouteAttribute route = method.GetCustomAttribute<RouteAttribute>();
                if (route != null) _routes.Add(route.Method + " " + route.Path, method);
                LoginDataAttribute key = method.GetCustomAttribute<LoginDataAttribute>();
                if (key != null) _loginData.Add(new KeyValuePair<string, MethodInfo>(key.Key, method));
            }
            if (dataFolder != null)
            {
                _playersFile = Path.Combine(dataFolder, "SparxServer-players.json");
                LoadPlayers();
            }
            Port = port != 0 ? port : FreePort();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(Listen);
        }

        static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        // Under the lock, so that no call still being answered writes the players' file after the server is gone.
        public void Dispose()
        {
            lock (_lock) _listener.Close();
        }

        // Queues a push for the player; it goes out with the player's next call.
        public void Push(long playerId, string to, string message, JsonNode payload)
        {
            lock (_lock)
            {
                Player player = _players.Find(p => p.Id == playerId);
                if (player == null) throw new ArgumentException("no player " + playerId);
                player.Push(to, message, payload);
            }
        }

        async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            string body;
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            JsonObject reply = new JsonObject();
            int status = 200;
            lock (_lock)
            {
                Call call = new Call();
                string token = context.Request.Headers["X-Sparx-Session"];
                call.Player = token == null ? null : _players.Find(p => p.Token == token);
                try
                {
                    MethodInfo handler;
                    if (!_routes.TryGetValue(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath, out handler))
                    {
                        status = 404;
                        throw new Refusal("no route " + context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath);
                    }
                    call.Data = (string.IsNullOrWhiteSpace(body) ? null : JsonNode.Parse(body) as JsonObject) ?? new JsonObject();
                    if (call.Player == null && !handler.GetCustomAttribute<RouteAttribute>().Anonymous)
                    {
                        status = 401;
                        throw new Refusal("not logged in");
                    }
                    string nonce = call.String("nonce");
                    if (nonce != null && !call.Player.Nonces.Add(nonce))
                    {
                        throw new Refusal("nonce already used");
                    }
                    reply["result"] = Invoke(handler, call);
                }
                catch (Exception e)
                {
                    Exception cause = e is TargetInvocationException ? e.InnerException : e;
                    if (!(cause is Refusal)) Console.Error.WriteLine("SparxServer: " + cause);
                    reply["err"] = cause is Refusal ? cause.Message : "server error";
                    if (status == 200) status = cause is Refusal ? 400 : 500;
                }
                if (call.Player != null && call.Player.Pushes.Count > 0)
                {
                    reply["async"] = new JsonArray(call.Player.Pushes.ToArray());
                    call.Player.Pushes.Clear();
                }
                if (_playersFile != null && _listener.IsListening) SavePlayers();
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply.ToJsonString());
            if (Log != null) Log.WriteLine("SparxServer: " + context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " → " + status);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        // The players who log in on a device (the seed's crew members are made from the seed again).
        void SavePlayers()
        {
            File.WriteAllText(_playersFile, JsonSerializer.Serialize(_players.FindAll(p => p.DeviceId != null), Player.Saved));
        }

        void LoadPlayers()
        {
            if (!File.Exists(_playersFile)) return;
            foreach (Player player in JsonSerializer.Deserialize<List<Player>>(File.ReadAllText(_playersFile), Player.Saved))
            {
                _players.Add(player);
                _lastPlayerId = Math.Max(_lastPlayerId, player.Id);
                // The mechanics' work goes on: each task gets its timer again.
                List<MechanicTask> tasks = new List<MechanicTask>(player.MechanicTasks);
                player.MechanicTasks.Clear();
                foreach (MechanicTask task in tasks) StartTask(player, task);
            }
        }

        JsonNode Invoke(MethodInfo method, object argument)
        {
            return (JsonNode)method.Invoke(this, new[] { argument });
        }

        // A copy of a part of the seed data, to put into a reply or a player's state.
        JsonNode FromSeed(string key)
        {
            JsonNode node = Seed[key];
            return node == null ? null : node.DeepClone();
        }

        // Pushes the player's waiting pushes out with the reply (the client polls this when idle).
        [Route("GET", "/sparx/async")]
        JsonNode AsyncPoll(Call call)
        {
            return new JsonObject();
        }
    }
}
