/*
 * Sets up the play scene in Awake. It builds the HUD and level, picks a spawn point, creates the
 * player, hooks player and network events, adds helper components and starts the music and ambient
 * sound. Update counts play time, ticks jobs and, in a network session, sends the player's state
 * about 15 times per second. Save, load, respawn and menu actions go through GameState and reload
 * a scene, which runs Awake again. Boot makes sure the settings, a new game state and the audio
 * object are set up once per run.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalriVan
{
    /// Pokreće nivo: kreira igrača u hale, gradi HUD, drži glavne poveznice.
    public class GameController : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy only if it still points to this instance, so a
        /// newer controller is not cleared by an older one.
        /// </summary>
        public static GameController I;
        public Level01 level;
        public PlayerController player;
        public Hud hud;

        void Awake()
        {
            I = this;
            // Must run before Settings or GameState are read below. Its static flag means
            // GameState.NewGame happens only on the first scene load, not on reloads.
            Boot.EnsureInit();
            // Time.timeScale is static and survives scene loads, so it is reset here.
            Time.timeScale = 1;
            hud = Hud.Create(this);
            // The HUD is created first because Level01.Build takes it as an argument.
            level = Level01.Build(hud);

            Vector3 spawn = level.spawnPoint;
            float yaw = level.spawnYaw;
            bool resume = GameState.HasSavedPosition;
            if (resume)
            {
                // The 0.1 lift places the player slightly above the saved position.
                spawn = GameState.SavedPosition + Vector3.up * 0.1f;
                yaw = GameState.SavedYaw;
            }
            else if (Net.Active && !Net.IsHost)
            {
                // Svaki prijatelj izlazi svojim vratima ispod domaćina.
                spawn += new Vector3(1.5f + (Net.MyId % 6) * 0.8f, 0, 1.0f);
            }

            // Prewarm runs before the player spawns, at the same position.
            if (OpenWorld.I != null) OpenWorld.I.Prewarm(spawn); // puna rezolucija oko igrača
            player = PlayerController.Spawn(spawn, yaw);
            Atmosphere.ConfigureCamera(player.cam);

            level.atmosphere.follow = player.transform; // atmosfera prati igrača
            hud.player = player;
            player.PromptChanged += hud.SetPrompt;
            player.Died += OnDied;

            // The intro and hint show only on a fresh start, not when resuming from a saved
            // position.
            if (!resume)
            {
                hud.ShowIntro();
                GameState.Say("Pritisni E kod predmeta i ljudi. Izlaz iz hale je na sjeveru.");
            }

            gameObject.AddComponent<Mozak>();
            gameObject.AddComponent<LawRunner>();
            gameObject.AddComponent<Wildlife>();
            AgeGate.Create(gameObject);
            if (System.IO.File.Exists(PlaytestRunner.RequestFile)) gameObject.AddComponent<PlaytestRunner>(); // automatski test
            if (Settings.IsMobile)
                TouchControls.Create(hud);
            else
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }

            // These are static events, so each handler is removed again in OnDestroy. Otherwise a
            // destroyed controller would keep receiving them.
            Net.StateReceived += OnRemoteState;
            Net.VehicleReceived += OnRemoteVehicle;
            Net.PlayersChanged += SyncRemotes;
            Net.ServerClosed += OnServerClosed;
            if (Net.Active)
            {
                SyncRemotes();
                if (Net.IsHost)
                {
                    var ips = Net.LocalAddresses();
                    hud.AddChat("", $"Ti si domaćin. Prijatelji se spajaju na: " +
                        (ips.Count > 0 ? string.Join(", ", ips) : "tvoju IP adresu") + $" (port {Net.Port})");
                }
            }


            // Music ignores a repeated track name, so a scene reload keeps the current track
            // playing.
            Audio.I.Music("muzika_istrazivanje");
            Audio.I.Ambient("vjetar");
        }

        void OnDestroy()
        {
            Net.StateReceived -= OnRemoteState;
            Net.VehicleReceived -= OnRemoteVehicle;
            Net.PlayersChanged -= SyncRemotes;
            Net.ServerClosed -= OnServerClosed;
            if (I == this) I = null;
        }

        /// <summary>
        /// Remote avatars keyed by network player id. The local id is never added.
        /// </summary>
        readonly Dictionary<int, RemotePlayer> _remotes = new Dictionary<int, RemotePlayer>();
        float _netT;

        void Update()
        {
            // Play time only grows while the game is not paused.
            if (Time.timeScale > 0) GameState.PlayTime += Time.unscaledDeltaTime;
            Jobs.Tick(player); // poslovi i ispit iz vožnje
            if (Net.Active && player != null)
            {
                _netT += Time.unscaledDeltaTime;
                // The timer is reset to 0, not reduced by the interval, so leftover time is
                // dropped and the real rate can fall slightly below 15.
                if (_netT >= 1f / 15f) // 15 paketa u sekundi
                {
                    _netT = 0;
                    // Horizontal speed and vertical velocity are sent as separate values.
                    Vector3 v = player.velocity;
                    v.y = 0;
                    string anim = player.driving ? "drive" : player.animState;
                    Net.SendState(player.transform.position, player.transform.eulerAngles.y, anim, v.magnitude, player.velocity.y, player.attackCount);
                    if (player.driving)
                        Net.SendVehicle(player.driving.index, player.driving.transform.position, player.driving.transform.eulerAngles.y);
                }
            }
        }

        /// <summary>
        /// Saves to slot 1 when the app is paused, unless there is no player or the player is dead.
        /// </summary>
        void OnApplicationPause(bool paused) { if (paused && player != null && !player.dead) SaveToSlot(1); }

        // ---------------- Mrežni prijatelji ----------------

        void SyncRemotes()
        {
            // The ids to drop are collected first, because a dictionary cannot be changed while it
            // is being enumerated.
            var gone = new List<int>();
            foreach (var kv in _remotes) if (!Net.Players.ContainsKey(kv.Key)) gone.Add(kv.Key);
            foreach (int id in gone)
            {
                // Unity's null check skips avatars already destroyed elsewhere.
                if (_remotes[id]) Destroy(_remotes[id].gameObject);
                _remotes.Remove(id);
            }
            foreach (var kv in Net.Players)
            {
                if (kv.Key == Net.MyId) continue;
                if (!_remotes.ContainsKey(kv.Key))
                    _remotes[kv.Key] = RemotePlayer.Create(kv.Key, kv.Value);
                else
                    _remotes[kv.Key].SetName(kv.Value);
            }
        }

        void OnRemoteState(int id, string[] data)
        {
            // State from an unknown id triggers a resync first. It is applied only if that resync
            // created an avatar.
            if (!_remotes.ContainsKey(id)) SyncRemotes();
            if (_remotes.TryGetValue(id, out var rp) && rp != null) rp.Apply(data);
        }

        void OnRemoteVehicle(int index, Vector3 pos, float yaw)
        {
            // Linear scan that skips destroyed entries and updates only the first vehicle with a
            // matching index.
            foreach (var d in Drivable.Registry)
                if (d && d.index == index) { d.ApplyRemote(pos, yaw); return; }
        }

        void OnServerClosed()
        {
            GameState.Say("Veza s domaćinom je prekinuta.");
            // The 2 s delay gives the message time to show before the menu loads.
            Invoke(nameof(GoToMenu), 2f);
        }

        public void SaveToSlot(int slot)
        {
            GameState.Save(slot, player.transform.position, player.Yaw);
        }

        public void LoadSlot(int slot)
        {
            var r = GameState.ReadSlot(slot);
            // Falls back to the empty-slot text when no error message is given.
            if (!r.ok) { hud.Notify(r.error ?? "Pozicija je prazna."); return; }
            // The data is applied before the reload, so the new scene's Awake picks up the loaded
            // position.
            GameState.Apply(r.data);
            Time.timeScale = 1;
            UnityEngine.SceneManagement.SceneManager.LoadScene("Igra");
        }

        public void Respawn()
        {
            // Respawn restores 60% of max health, for example 60 of 100. Clearing the saved
            // position makes Awake use the level spawn and show the intro again.
            GameState.Health = GameState.MaxHealth * 0.6f;
            GameState.HasSavedPosition = false;
            Time.timeScale = 1;
            UnityEngine.SceneManagement.SceneManager.LoadScene("Igra");
        }

        public void GoToMenu()
        {
            Net.Leave();
            // Stops ambient sound and rain, but music keeps playing on the persistent audio
            // object.
            Audio.I.StopAmbient();
            Time.timeScale = 1;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            UnityEngine.SceneManagement.SceneManager.LoadScene("Meni");
        }

        public void ApplyQuality()
        {
            Settings.Apply();
            if (player) Atmosphere.ConfigureCamera(player.cam);
            // Shadow settings apply only when the level, its atmosphere and the moon light all
            // exist.
            if (level && level.atmosphere && level.atmosphere.moon)
                level.atmosphere.moon.shadows = Settings.Shadows ? LightShadows.Soft : LightShadows.None;
            RenderSettings.fog = Settings.Fog;
        }

        void OnDied()
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            // The death screen appears 1.5 s after the cursor is released.
            Invoke(nameof(ShowDeath), 1.5f);
        }

        void ShowDeath() { hud.ShowDeath(); }
    }

    /// Čini da svi sistemi krenu od ispravnih početnih vrijednosti.
    public static class Boot
    {
        /// <summary>
        /// Set on the first call, so later calls return at once.
        /// </summary>
        static bool _done;
        public static void EnsureInit()
        {
            if (_done) return;
            _done = true;
            Settings.Load();
            GameState.NewGame();
            // Reading the property forces the persistent audio object to exist.
            var _ = Audio.I;
        }
    }
}
