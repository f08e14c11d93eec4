/*
 * Keeps a saved server list in PlayerPrefs as newline-separated name|address lines. It queries a
 * server on a background task by sending an INFO? datagram over UDP and parsing the pipe-separated
 * reply into a ServerInfo. DedicatedServer starts headless hosting from command-line flags and
 * logs status once a minute. RemotePlayer shows another player from received move fields, snapping
 * on the first move and smoothing toward later ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace DalriVan
{
    /// <summary>Spašena lista servera (PlayerPrefs, ključ "serveri", red ime|adresa).
    /// Pinguje INFO paketom (v2).</summary>
    public static class ServerList
    {
        /// <summary>
        /// Lines without a non-blank second field are skipped, so an empty default or a trailing
        /// newline yields nothing; fields past the second are ignored.
        /// </summary>
        public static List<(string name, string address)> Load()
        {
            var list = new List<(string, string)>();
            foreach (var line in PlayerPrefs.GetString("serveri", "").Split('\n'))
            {
                var p = line.Split('|');
                if (p.Length >= 2 && p[1].Trim() != "") list.Add((p[0], p[1]));
            }
            return list;
        }
        /// <summary>
        /// Separators are stripped so each entry reloads as one two-field line; a name "A|B" is
        /// stored as "AB".
        /// </summary>
        public static void Save(List<(string name, string address)> list)
        {
            var sb = new StringBuilder();
            foreach (var (name, address) in list)
                sb.Append(name.Replace("|", "").Replace("\n", "")).Append('|')
                  .Append(address.Replace("|", "").Trim()).Append('\n');
            PlayerPrefs.SetString("serveri", sb.ToString());
            PlayerPrefs.Save();
        }
        public static void Add(string name, string address)
        {
            var l = Load();
            // An existing entry with the same trimmed address is replaced, which moves it to the
            // end. A blank name falls back to the address.
            l.RemoveAll(x => x.address == address.Trim());
            l.Add((string.IsNullOrWhiteSpace(name) ? address.Trim() : name.Trim(), address.Trim()));
            Save(l);
        }
        public static void Remove(string address)
        {
            var l = Load();
            // The match is exact against the stored address, which Save already trimmed.
            l.RemoveAll(x => x.address == address);
            Save(l);
        }

        public static Task<ServerInfo> Query(string address, int timeoutMs = 1500)
        {
            return Task.Run(() =>
            {
                var info = new ServerInfo { address = address };
                if (!Net.ParseAddress(address, out var ep, out string perr))
                { info.status = perr; return info; }
                try
                {
                    // Port 0 lets the OS pick the local port.
                    using (var udp = new UdpClient(0))
                    {
                        // After timeoutMs, Receive throws a SocketException, which is reported as
                        // offline.
                        udp.Client.ReceiveTimeout = timeoutMs;
                        Stopwatch sw = Stopwatch.StartNew();
                        byte[] req = Encoding.UTF8.GetBytes("INFO?");
                        udp.Send(req, req.Length, ep);
                        IPEndPoint from = null;
                        byte[] resp = udp.Receive(ref from);
                        // Ping is the full round trip, from send to the reply arriving.
                        info.ping = (int)sw.ElapsedMilliseconds;
                        string[] p = Encoding.UTF8.GetString(resp).Split('|');
                        // The expected reply is INFO|name|players|max|password flag|protocol, plus
                        // an optional seventh dedicated flag. A failed TryParse leaves the count
                        // at 0.
                        if (p.Length >= 6 && p[0] == "INFO")
                        {
                            info.online = true;
                            info.name = p[1];
                            int.TryParse(p[2], out info.players);
                            int.TryParse(p[3], out info.max);
                            info.password = p[4] == "1";
                            info.versionOk = p[5] == Net.Protocol.ToString();
                            info.dedicated = p.Length > 6 && p[6] == "1";
                            // A version mismatch wins over full. With players 16 and max 16 the
                            // status is "pun", and an unparsable max of 0 also reads as full.
                            info.status = !info.versionOk ? "druga verzija igre"
                                        : info.players >= info.max ? "pun" : "online";
                        }
                        else info.status = "nepoznat odgovor";
                    }
                }
                catch (SocketException) { info.status = "offline (ne odgovara)"; }
                catch (Exception e) { info.status = "greška: " + e.Message; }
                return info;
            });
        }
    }

    /// <summary>Namjenski server bez ekrana/UI-ja (-server -port -name -password -max).</summary>
    public class DedicatedServer : MonoBehaviour
    {
        public static bool Running;
        float _t;

        /// <summary>
        /// Returns false only when -server is absent. If hosting fails it still returns true after
        /// calling Application.Quit(1). Arg falls back to the default when the key is missing or is
        /// the last argument.
        /// </summary>
        public static bool TryStartFromCommandLine()
        {
            var args = Environment.GetCommandLineArgs();
            if (Array.IndexOf(args, "-server") < 0) return false;
            string Arg(string key, string def)
            { int i = Array.IndexOf(args, key); return i >= 0 && i + 1 < args.Length ? args[i + 1] : def; }
            // On a parse failure TryParse leaves port or max at 0.
            int.TryParse(Arg("-port", Net.DefaultPort.ToString()), out int port);
            int.TryParse(Arg("-max", "16"), out int max);
            Application.targetFrameRate = 30;
            QualitySettings.vSyncCount = 0;
            AudioListener.volume = 0f;
            string err = Net.HostDedicated(Arg("-name", "Paklena Bašta server"), port, Arg("-password", ""), max);
            if (err != "") { UnityEngine.Debug.LogError("[SERVER] " + err); Application.Quit(1); return true; }
            var go = new GameObject("NamjenskiServer");
            // Kept across scene loads so Update keeps logging.
            DontDestroyOnLoad(go);
            go.AddComponent<DedicatedServer>();
            Running = true;
            return true;
        }
        /// <summary>
        /// Unscaled time makes the 60-second log interval independent of timeScale.
        /// </summary>
        void Update()
        {
            _t += Time.unscaledDeltaTime;
            if (_t < 60) return;
            _t = 0;
            UnityEngine.Debug.Log($"[SERVER] {Net.ServerName}: {Net.Players.Count}/{Net.MaxPlayers} igrača · port {Net.Port} · odbačenih pomaka: {Net.RejectedMoves}");
        }
    }

    /// <summary>Drugi igrač: roba ga podacima pomaka, ne lokalnom fizikom.</summary>
    public class RemotePlayer : MonoBehaviour
    {
        public int id;
        CharacterAnim _anim;
        UnityEngine.TextMesh _label;
        Vector3 _target;
        float _yaw, _speed, _vy;
        string _animName = "idle";
        /// <summary>
        /// -1 means no move has arrived yet, so the first packet's counter does not fire an attack.
        /// </summary>
        int _attacks = -1;
        bool _has;

        public static RemotePlayer Create(int id, string name)
        {
            var go = new GameObject("Igrac_" + id);
            var rp = go.AddComponent<RemotePlayer>();
            rp.id = id;
            rp._anim = go.AddComponent<CharacterAnim>();
            rp._anim.Load("Amar");
            var labelGo = new GameObject("ime");
            labelGo.transform.SetParent(go.transform, false);
            labelGo.transform.localPosition = Vector3.up * 2.2f;
            rp._label = labelGo.AddComponent<TextMesh>();
            rp._label.characterSize = 0.05f;
            rp._label.fontSize = 48;
            rp._label.anchor = TextAnchor.MiddleCenter;
            rp._label.color = new Color(0.6f, 0.9f, 1f);
            labelGo.AddComponent<Billboard>();
            rp.SetName(name);
            // Staying inactive until Apply avoids showing the player at the origin.
            go.SetActive(false); // prikazuje se kad stigne prvi pomak
            return rp;
        }
        public void SetName(string n) { _label.text = n; }

        /// <summary>
        /// Fields p[2..4] are position, p[5] yaw, p[6] animation name, p[7] speed and p[8] vertical
        /// speed, with an optional attack counter in p[9]. Floats use the invariant culture, so a
        /// decimal point is required.
        /// </summary>
        public void Apply(string[] p)
        {
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            _target = new Vector3(float.Parse(p[2], inv), float.Parse(p[3], inv), float.Parse(p[4], inv));
            _yaw = float.Parse(p[5], inv);
            _speed = float.Parse(p[7], inv);
            _vy = float.Parse(p[8], inv);
            _animName = p[6];
            int attacks = p.Length > 9 ? int.Parse(p[9]) : 0;
            // Novi udarac u pomaku → lokalno okidanje.
            if (_attacks >= 0 && attacks != _attacks) _anim.DoAttack();
            _attacks = attacks;
            if (!_has)
            {
                _has = true;
                transform.position = _target;
                gameObject.SetActive(true);
            }
        }

        void Update()
        {
            if (!_has) return;
            // Frame-rate independent smoothing: k = 1 − e^(−12·dt), so at 60 fps (dt ≈ 0.0167)
            // each frame covers about 18% of the remaining gap.
            float k = 1f - Mathf.Exp(-Time.deltaTime * 12f);
            // Gaps over 6 units snap instead of sliding.
            transform.position = Vector3.Distance(transform.position, _target) > 6f
                ? _target : Vector3.Lerp(transform.position, _target, k);
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(0, _yaw, 0), k);
            // U vozilu se model lika skriva.
            bool drv = _animName == "drive";
            // SetActive is called only when the visibility actually has to change.
            if (_anim.model && _anim.model.gameObject.activeSelf == drv) _anim.model.gameObject.SetActive(!drv);
            // "air" means not grounded, and any name starting with "crouch" sets crouch.
            _anim.Set(_speed, _animName != "air", _vy, _animName.StartsWith("crouch"));
        }
    }
}
