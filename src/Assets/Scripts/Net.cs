/*
 * Runs a co-op session over one UDP socket, either as host, headless server or client connecting
 * to a host address. The static API works through a single hidden component created on first use.
 * That component queues datagrams from the background receive callback and handles them in Update
 * on the main thread. Messages are pipe-separated text fields. The host keeps the player list,
 * assigns ids, checks movement speed and relays STATE, VEH and CHAT to the other clients. Clients
 * accept packets only from the server's address. Both sides ping every 2 s and drop a peer after
 * 10 s of silence. Results reach game code through the static events.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Globalization;
using System.Collections.Concurrent;
using UnityEngine;

namespace DalriVan
{
    /// Kooperativni multiplayer — jedan igrač domaćin (LAN ili internet kroz port forwarding),
    /// ostali se spajaju s njegovom adresom. UDP, Unity API je samo na glavnoj niti.
    public class Net : MonoBehaviour
    {
        public const int DefaultPort = 7777;
        public const int Protocol = 2;
        public static int MaxPlayers = 8;
        public static string ServerName = "Paklena Bašta";
        public static string ServerPassword = "";
        public static string MyName = "Anons";
        public static bool Active;     // mrežna igra u toku
        public static bool IsHost;
        public static bool Connected;

        public static readonly Dictionary<int, string> Players = new Dictionary<int, string>();

        public static event Action<int, Vector3, float> VehicleReceived;
        /// <summary>
        /// A host sends the update straight to every client. A client sends it to the host, which
        /// replaces the id field with the sender's id and relays it.
        /// </summary>
        public static void SendVehicle(int index, Vector3 p, float yaw)
        {
            if (!Active || !Connected || !_i) return;
            string msg = FormattableString.Invariant($"VEH|{MyId}|{index}|{p.x:0.00}|{p.y:0.00}|{p.z:0.00}|{yaw:0.0}");
            if (IsHost) _i.Broadcast(msg, -1); else _i.SendTo(_i._server, msg);
        }
        /// <summary>
        /// Field layout is VEH|id|vehicle|x|y|z|yaw; callers have already checked there are at
        /// least 7 fields. Any field that does not parse drops the whole message.
        /// </summary>
        static void RaiseVehicle(string[] p)
        {
            var inv = CultureInfo.InvariantCulture;
            if (!int.TryParse(p[2], out int idx)) return;
            if (!float.TryParse(p[3], NumberStyles.Float, inv, out float x) ||
                !float.TryParse(p[4], NumberStyles.Float, inv, out float y) ||
                !float.TryParse(p[5], NumberStyles.Float, inv, out float z) ||
                !float.TryParse(p[6], NumberStyles.Float, inv, out float yaw)) return;
            VehicleReceived?.Invoke(idx, new Vector3(x, y, z), yaw);
        }

        public static int RejectedMoves;
        // Server provjerava je li igrač zaista mogao prijeći put između dvije poruke — inače odbacuje pomak.
        Dictionary<int, (Vector3 pos, float time)> _lastPos = new Dictionary<int, (Vector3, float)>();
        /// <summary>
        /// Checks the claimed position against the last accepted one, at most 45 m/s. Example: 10 m
        /// covered in 0.1 s is 100 m/s, so the move is rejected. A rejected move does not update
        /// _lastPos, so the next packet is measured from the old position. The time step is floored
        /// at 0.05 s, and gaps of 3 s or more are always accepted. The first report from an id is
        /// always accepted.
        /// </summary>
        bool PlausibleMove(int id, string sx, string sy, string sz)
        {
            var inv = CultureInfo.InvariantCulture;
            if (!float.TryParse(sx, NumberStyles.Float, inv, out float x) ||
                !float.TryParse(sy, NumberStyles.Float, inv, out float y) ||
                !float.TryParse(sz, NumberStyles.Float, inv, out float z)) return false;
            Vector3 here = new Vector3(x, y, z);
            float now = Time.unscaledTime;
            if (_lastPos.TryGetValue(id, out var prev))
            {
                float dt = Mathf.Max(0.05f, now - prev.time);
                float dist = Vector3.Distance(here, prev.pos);
                float max = 45f;
                if (dist / dt > max && dt < 3f)
                {
                    RejectedMoves++;
                    // The counter is shared across all players; the headless log fires on the 1st,
                    // 21st, 41st… rejection.
                    if (Dedicated && RejectedMoves % 20 == 1)
                        Debug.Log($"[SERVER] odbačen sumnjiv pomak igrača {id} ({dist / dt:0} m/s)");
                    return false;     // prebrz pomak — to nije trčanje nego teleport
                }
            }
            _lastPos[id] = (here, now);
            return true;
        }
        public static int Port = DefaultPort;
        public static int MyId;              // moj id u igri
        public static bool Dedicated;        // server bez ekrana

        static Net _i;
        readonly Dictionary<int, IPEndPoint> _clients = new Dictionary<int, IPEndPoint>();
        /// <summary>
        /// Ids only grow and are never reused in a session; the headless server itself uses id 0
        /// and is not in Players.
        /// </summary>
        int _nextId = 2;                 // igrač 1 je domaćin
        readonly Dictionary<int, float> _lastSeen = new Dictionary<int, float>();
        /// <summary>
        /// Filled on the receive thread and drained in Update; the concurrent queue is the only
        /// state both threads touch.
        /// </summary>
        readonly ConcurrentQueue<(string msg, IPEndPoint from)> _inbox = new ConcurrentQueue<(string, IPEndPoint)>();
        UdpClient _udp;
        IPEndPoint _server;
        float _joinDeadline;
        float _ping;
        float _serverSeen;        // kad je zadnji put nešto stiglo od domaćina

        /// <summary>
        /// The component is created on first use and marked DontDestroyOnLoad, so the socket and
        /// queue survive scene loads.
        /// </summary>
        static Net I
        {
            get
            {
                if (!_i)
                {
                    var go = new GameObject("Mreza");
                    DontDestroyOnLoad(go);
                    _i = go.AddComponent<Net>();
                }
                return _i;
            }
        }

        // ===== javni API =====
        /// <summary>uspješan poziv vraća "", neuspješan poruku o grešci</summary>
        public static string Host(string name, int port = DefaultPort, string password = "", string serverName = "")
        {
            // Open closes any earlier session first, so hosting twice replaces the old socket.
            string err = Open(port);
            if (err != "") return err;
            Connected = IsHost = Active = true; Dedicated = false;
            MyName = Clean(name);
            // An empty server name becomes the player's name plus " — igra"; a given name is
            // limited to 32 characters.
            ServerName = string.IsNullOrWhiteSpace(serverName) ? MyName + " — igra" : CleanText(serverName, 32);
            ServerPassword = (password ?? "").Trim();
            Players.Clear();
            MyId = 1;
            Players[1] = MyName;
            PlayersChanged?.Invoke();
            return "";
        }

        /// Server bez grafike.
        public static string HostDedicated(string serverName, int port, string password, int maxPlayers)
        {
            string err = Open(port);
            if (err != "") return err;
            Connected = IsHost = Active = true; Dedicated = true;
            MyId = 0;
            MyName = "SERVER";
            ServerName = CleanText(string.IsNullOrWhiteSpace(serverName) ? "Paklena Bašta server" : serverName, 32);
            ServerPassword = (password ?? "").Trim();
            // Players stays empty here, so the server itself does not take a slot out of
            // MaxPlayers.
            MaxPlayers = Mathf.Clamp(maxPlayers, 1, 64);
            Players.Clear();
            PlayersChanged?.Invoke();
            Debug.Log($"[SERVER] '{ServerName}' radi na UDP portu {Port} (do {MaxPlayers} igrača, lozinka: {(ServerPassword == "" ? "ne" : "da")})");
            return "";
        }

        static string Open(int port)
        {
            Leave();
            // A port of zero or below falls back to 7777.
            Port = port <= 0 ? DefaultPort : port;
            try
            {
                I._udp = new UdpClient(Port);
                I._udp.BeginReceive(I.OnReceive, null);
            }
            catch (Exception e) { return $"Ne mogu otvoriti port {Port} (možda je zauzet): {e.Message}"; }
            return "";
        }

        /// <summary>"ime ili IP" ili "ime ili IP:port" → endpoint</summary>
        public static bool ParseAddress(string address, out IPEndPoint ep, out string error)
        {
            ep = null; error = "";
            address = (address ?? "").Trim();
            if (address == "") { error = "Upiši adresu servera."; return false; }
            int port = DefaultPort;
            // Only a colon after the first character counts, and only if the text after it is
            // numeric: "host:9000" uses 9000, while "host:abc" is looked up whole on port 7777.
            int colon = address.LastIndexOf(':');
            if (colon > 0 && int.TryParse(address.Substring(colon + 1), out int p))
            {
                port = p;
                address = address.Substring(0, colon);
            }
            try
            {
                IPAddress ip = null;
                // The first IPv4 result is used; a host that resolves only to IPv6 addresses is
                // reported as invalid.
                foreach (var a in Dns.GetHostAddresses(address))
                    if (a.AddressFamily == AddressFamily.InterNetwork) { ip = a; break; }
                if (ip == null) { error = "Neispravna adresa."; return false; }
                ep = new IPEndPoint(ip, port);
                return true;
            }
            catch (Exception e) { error = "Adresa nije pronađena: " + e.Message; return false; }
        }

        public static string Join(string name, string address, string password = "")
        {
            Leave();
            if (!ParseAddress(address, out var ep, out string err)) return err;
            try
            {
                I._server = ep;
                // Port 0 lets the system pick a free local port; the host learns it from the
                // sender endpoint of HELLO.
                I._udp = new UdpClient(0);
                I._udp.BeginReceive(I.OnReceive, null);
            }
            catch (Exception e) { return "Mreža nije dostupna: " + e.Message; }
            Active = true; IsHost = false; Connected = false; Dedicated = false;
            MyName = Clean(name);
            Players.Clear();
            // Connected stays false until WELCOME arrives; Update gives up after 10 s.
            I._joinDeadline = Time.unscaledTime + 10f;
            // Pipes are removed from the password so it stays one field.
            I.SendTo(I._server, $"HELLO|{Protocol}|{MyName}|{(password ?? "").Replace("|", "")}");
            return "";
        }

        public static void Leave()
        {
            // Peers are told first (BYE to all clients from a host, LEAVE from a connected
            // client), then the socket is closed; send or close errors are ignored.
            if (_i != null && _i._udp != null)
            {
                try
                {
                    if (IsHost) _i.Broadcast("BYE|1", -1);
                    else if (Connected) _i.SendTo(_i._server, $"LEAVE|{MyId}");
                    _i._udp.Close();
                }
                catch { }
                _i._udp = null;
                _i._clients.Clear();
                _i._lastSeen.Clear();
            }
            // Flags and the player list are reset even when no socket was open.
            Connected = IsHost = Active = Dedicated = false;
            Players.Clear();
            if (_i != null) _i._lastPos.Clear();
        }

        static string CleanText(string n, int max)
        {
            // Pipes are removed so a name or text cannot add fields; unlike Clean this may return
            // an empty string.
            n = (n ?? "").Replace("|", "").Trim();
            return n.Length > max ? n.Substring(0, max) : n;
        }

        static string Clean(string n)
        {
            n = (n ?? "").Replace("|", "").Trim();
            if (n.Length > 16) n = n.Substring(0, 16);
            // Names are capped at 16 characters, and an empty name becomes "Igrač".
            return n == "" ? "Igrač" : n;
        }

        /// Sve lokalne IPv4 adrese — za prikaz igraču koji hostuje.
        public static List<string> LocalAddresses()
        {
            var res = new List<string>();
            try
            {
                foreach (var a in Dns.GetHostAddresses(Dns.GetHostName()))
                    if (a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a))
                        res.Add(a.ToString());
            }
            catch { }
            return res;
        }

        // ===== slanje =====
        void SendTo(IPEndPoint ep, string msg)
        {
            // Sends one datagram with the text as UTF-8; with no socket or endpoint nothing
            // happens, and send errors are ignored.
            if (_udp == null || ep == null) return;
            var data = System.Text.Encoding.UTF8.GetBytes(msg);
            try { _udp.Send(data, data.Length, ep); } catch { }
        }

        /// <summary>
        /// Ids are positive, so -1 sends to every client.
        /// </summary>
        void Broadcast(string msg, int exceptId)
        {
            foreach (var kv in _clients)
                if (kv.Key != exceptId) SendTo(kv.Value, msg);
        }

        // ===== primanje (pozadinska nit) =====
        void OnReceive(IAsyncResult ar)
        {
            try
            {
                if (_udp == null) return;
                IPEndPoint ep = null;
                byte[] data = _udp.EndReceive(ar, ref ep);
                _inbox.Enqueue((System.Text.Encoding.UTF8.GetString(data), ep));
                _udp.BeginReceive(OnReceive, null);
            }
            catch (ObjectDisposedException) { }
            catch (Exception) { try { _udp?.BeginReceive(OnReceive, null); } catch { } }
        }

        void Update()
        {
            while (_inbox.TryDequeue(out var item)) Handle(item.msg, item.from);
            if (!Active) return;

            if (!IsHost && !Connected && Time.unscaledTime > _joinDeadline)
            {
                Leave();
                ConnectionFailed?.Invoke("Domaćin ne odgovara (isteklo vrijeme). Provjeri IP adresu, port 7777 i firewall.");
                return;
            }

            _ping += Time.unscaledDeltaTime;
            // Every 2 s: a host pings all clients and removes any not heard from for over 10 s; a
            // client pings the host and leaves if the host has been silent for over 10 s.
            if (_ping > 2f)
            {
                _ping = 0;
                if (IsHost)
                {
                    Broadcast("PING", -1);
                    var stale = new List<int>();
                    foreach (var kv in _lastSeen)
                        if (Time.unscaledTime - kv.Value > 10f) stale.Add(kv.Key);
                    // Stale ids are collected first because RemovePeer edits _lastSeen, which
                    // cannot change while being enumerated.
                    foreach (var id in stale) RemovePeer(id);
                }
                else if (Connected)
                {
                    SendTo(_server, $"PING|{MyId}");
                    if (Time.unscaledTime - _serverSeen > 10f) { Leave(); ServerClosed?.Invoke(); }  // server je nestao
                }
            }
        }

        /// <summary>
        /// Everything kept for the id is removed before LEFT is broadcast, so the departed peer is
        /// not sent it.
        /// </summary>
        void RemovePeer(int id)
        {
            if (!Players.ContainsKey(id)) return;
            var name = Players[id];
            Players.Remove(id); _clients.Remove(id); _lastSeen.Remove(id);
            _lastPos.Remove(id);
            if (Dedicated) Debug.Log($"[SERVER] {name} je izašao ({Players.Count}/{MaxPlayers})");
            Broadcast($"LEFT|{id}", -1);
            ChatReceived?.Invoke("", name + " je napustio igru.");
            PlayersChanged?.Invoke();
        }

        void Handle(string msg, IPEndPoint from)
        {
            var p = msg.Split('|');
            if (p.Length == 0) return;

            // ===================== domaćin prima =====================
            if (IsHost)
            {
                int from_id = -1;
                // The sender is found by a linear search over endpoints; -1 means not yet joined.
                // Any packet from a known client, including its PING, refreshes its last-seen
                // time.
                foreach (var kv in _clients) if (kv.Value.Equals(from)) from_id = kv.Key;
                if (from_id > 0) _lastSeen[from_id] = Time.unscaledTime;

                switch (p[0])
                {
                    case "INFO?":   // javi informacije bez spajanja
                        // Answered for anyone, joined or not: name, player count, limit, password
                        // flag, protocol and headless flag.
                        SendTo(from, $"INFO|{ServerName}|{Players.Count}|{MaxPlayers}|{(ServerPassword != "" ? 1 : 0)}|{Protocol}|{(Dedicated ? 1 : 0)}");
                        break;
                    case "HELLO":                                       // HELLO|verzija|ime|lozinka
                        if (p.Length < 3 || p[1] != Protocol.ToString()) { SendTo(from, "DENY|Različita verzija igre — ažuriraj igru."); break; }
                        if (ServerPassword != "" && (p.Length < 4 || p[3] != ServerPassword)) { SendTo(from, "DENY|Pogrešna lozinka servera."); break; }
                        // A repeated HELLO from a known endpoint keeps its id and skips the
                        // capacity check. For a new endpoint Players.Count includes the host's own
                        // entry unless headless, so with 8 slots a normal host takes 7 clients.
                        if (from_id < 0)
                        {
                            if (Players.Count >= MaxPlayers) { SendTo(from, "DENY|Igra je puna."); break; }
                            from_id = _nextId++;
                            _clients[from_id] = from;
                            _lastSeen[from_id] = Time.unscaledTime;
                        }
                        Players[from_id] = Clean(p[2]);
                        SendTo(from, $"WELCOME|{from_id}");                 // novom igraču pošalji sve igrače
                        // The list sent back includes the newcomer itself.
                        foreach (var kv in Players) SendTo(from, $"PLAYER|{kv.Key}|{kv.Value}");
                        Broadcast($"PLAYER|{from_id}|{Players[from_id]}", from_id);   // a njega — svima ostalima
                        ChatReceived?.Invoke("", Players[from_id] + " je u igri.");
                        if (Dedicated) Debug.Log($"[SERVER] {Players[from_id]} je ušao ({Players.Count}/{MaxPlayers}) sa {from}");
                        PlayersChanged?.Invoke();
                        break;
                    case "STATE":   // STATE|id|x|y|z|yaw|anim|speed|vy|attacks
                        if (from_id < 0 || p.Length < 9) return;
                        if (!PlausibleMove(from_id, p[2], p[3], p[4])) return;   // bez teleporta
                        // The id field is overwritten with the sender's real id before relaying,
                        // so a client cannot speak for another player.
                        p[1] = from_id.ToString();
                        Broadcast(string.Join("|", p), from_id);
                        StateReceived?.Invoke(from_id, p);
                        break;
                    case "VEH":   // VEH|id|vozilo|x|y|z|yaw
                        if (from_id < 0 || p.Length < 7) return;
                        p[1] = from_id.ToString();
                        Broadcast(string.Join("|", p), from_id);
                        RaiseVehicle(p);
                        break;
                    case "CHAT":
                        if (from_id < 0 || p.Length < 3) return;
                        string text = CleanText(p[2], 140);
                        if (text == "") return;
                        if (Dedicated) Debug.Log($"[SERVER] chat {Players[from_id]}: {text}");
                        Broadcast($"CHAT|{from_id}|{text}", from_id);
                        ChatReceived?.Invoke(Players[from_id], text);
                        break;
                    case "LEAVE":
                        if (from_id > 0) RemovePeer(from_id);
                        break;
                }
                return;
            }

            // ===================== klijent prima =====================
            if (_server == null || !from.Address.Equals(_server.Address)) return;  // osim servera, nitko
            _serverSeen = Time.unscaledTime;
            switch (p[0])
            {
                case "WELCOME":
                    if (p.Length < 2 || !int.TryParse(p[1], out int wid)) break;
                    MyId = wid;
                    Connected = true;
                    Players[MyId] = MyName;
                    ConnectionOk?.Invoke();
                    PlayersChanged?.Invoke();
                    break;
                case "DENY":
                    Leave();
                    ConnectionFailed?.Invoke(p.Length > 1 ? p[1] : "Odbijeno.");
                    break;
                case "PLAYER":
                {
                    if (p.Length < 3 || !int.TryParse(p[1], out int id)) break;
                    string pname = Clean(p[2]);
                    bool isNew = !Players.ContainsKey(id);
                    Players[id] = pname;
                    // A PLAYER entry carrying this client's own id, sent during the WELCOME
                    // sequence, does not produce a join notice.
                    if (isNew && id != MyId) ChatReceived?.Invoke("", pname + " je u igri.");
                    PlayersChanged?.Invoke();
                    break;
                }
                case "LEFT":
                {
                    if (p.Length < 2 || !int.TryParse(p[1], out int id)) break;
                    if (Players.TryGetValue(id, out var nm))
                    {
                        Players.Remove(id);
                        ChatReceived?.Invoke("", nm + " je napustio igru.");
                        PlayersChanged?.Invoke();
                    }
                    break;
                }
                case "STATE":
                    // Updates that carry this client's own id are ignored.
                    if (p.Length >= 9 && int.TryParse(p[1], out int sid) && sid != MyId)
                        StateReceived?.Invoke(sid, p);
                    break;
                case "VEH":
                    if (p.Length >= 7 && int.TryParse(p[1], out int vid) && vid != MyId) RaiseVehicle(p);
                    break;
                case "CHAT":
                    if (p.Length >= 3 && int.TryParse(p[1], out int cid) && Players.TryGetValue(cid, out var cname))
                        ChatReceived?.Invoke(cname, CleanText(p[2], 140));
                    break;
                case "BYE":
                    Leave();
                    ServerClosed?.Invoke();
                    break;
            }
        }

        public static void SendState(Vector3 p, float yaw, string anim, float speed, float vy, int attacks)
        {
            if (!Active || !Connected || !_i) return;
            // Invariant formatting keeps '.' as the decimal separator, so the receiving side's
            // invariant parsing works in any locale.
            string msg = FormattableString.Invariant($"STATE|{MyId}|{p.x:0.00}|{p.y:0.00}|{p.z:0.00}|{yaw:0.0}|{anim}|{speed:0.00}|{vy:0.00}|{attacks}");
            if (IsHost) _i.Broadcast(msg, -1);
            else _i.SendTo(_i._server, msg);
        }

        public static void SendChat(string text)
        {
            // Pipes become '/' here, while host-side cleaning removes them; text is cut to 140
            // characters.
            text = text.Replace("|", "/").Trim();
            if (text.Length > 140) text = text.Substring(0, 140);
            if (text == "" || !Active || !_i || Dedicated) return;
            // The message is shown locally because the relay leaves out the sender; a headless
            // server never sends chat.
            ChatReceived?.Invoke(MyName, text);     // da vidim svoju poruku
            string msg = $"CHAT|{MyId}|{text}";
            if (IsHost) _i.Broadcast(msg, -1);
            else _i.SendTo(_i._server, msg);
        }

        public static event Action<int, string[]> StateReceived;
        public static event Action PlayersChanged;
        public static event Action ConnectionOk;
        public static event Action ServerClosed;
        public static event Action<string> ConnectionFailed;
        public static event Action<string, string> ChatReceived;   // ime, tekst

        /// <summary>
        /// Peers get BYE or LEAVE on quit instead of waiting for the 10 s timeout.
        /// </summary>
        void OnApplicationQuit() => Leave();
    }

    /// Podaci o jednom serveru u listi.
    public class ServerInfo
    {
        public string name = "";
        public string address = "";
        public int players, max;
        public bool online, password, dedicated;
        public string status = "…";
        public int ping = -1;            // ms; -1 = još nema odgovora
        public bool versionOk = true;
    }
}
