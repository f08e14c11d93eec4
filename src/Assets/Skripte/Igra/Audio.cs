/*
 * Loads audio clips from Resources/Audio by name and plays them through one persistent object: a
 * looping music source that cross-fades between tracks, a looping ambient source, a separate
 * looping rain layer, and short-lived sources for one-shot and positional effects. The static
 * accessor creates that object on first use, so any caller can play sound without setup. Every
 * volume is scaled by the current Settings values when a sound starts or a fade runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DalriVan
{
    /// Zvučni sistem: muzika (sa prelazom), ambijent i SFX — sve iz Resources/Audio.
    public class Audio : MonoBehaviour
    {
        /// <summary>
        /// Backing field for the lazily created instance. Unity's overloaded null check also treats
        /// a destroyed instance as null, so the accessor would rebuild it.
        /// </summary>
        static Audio _i;
        public static Audio I
        {
            get
            {
                if (_i == null)
                {
                    var go = new GameObject("Zvuk");
                    // Marked to survive scene loads, so music keeps playing across scene changes.
                    DontDestroyOnLoad(go);
                    _i = go.AddComponent<Audio>();
                    // Init runs here, not in Awake, so the three looping sources exist before the
                    // instance is returned.
                    _i.Init();
                }
                return _i;
            }
        }

        /// <summary>
        /// Clip cache by name. A failed load stores null too, so a missing file is only searched
        /// once.
        /// </summary>
        readonly Dictionary<string, AudioClip> _clips = new Dictionary<string, AudioClip>();
        AudioSource _music, _ambient;
        AudioSource _rain;
        string _musicName = "";

        void Init()
        {
            _music = gameObject.AddComponent<AudioSource>();
            _music.loop = true;
            _ambient = gameObject.AddComponent<AudioSource>();
            _ambient.loop = true;
            _rain = gameObject.AddComponent<AudioSource>();
            _rain.loop = true;
            ApplyVolumes();
        }

        /// <summary>
        /// Does nothing before the instance exists. Rain volume is not set here; it is recomputed
        /// on each Rain call.
        /// </summary>
        public static void ApplyVolumes()
        {
            if (_i == null) return;
            AudioListener.volume = Settings.VolMaster;
            _i._music.volume = Settings.VolMusic * 0.6f;
            _i._ambient.volume = Settings.VolSfx * 0.35f;
        }

        public AudioClip Clip(string name)
        {
            if (!_clips.TryGetValue(name, out var c))
            {
                c = Resources.Load<AudioClip>("Audio/" + name);
                _clips[name] = c;
            }
            return c;
        }

        public void Music(string name)
        {
            // Asking for the current track is ignored, so the track is not restarted. The initial
            // empty name lets the first real request through.
            if (_musicName == name) return;
            _musicName = name;
            // Stops a fade still in progress so that two fades never drive the volume at once.
            StopAllCoroutines();
            StartCoroutine(FadeTo(name));
        }

        IEnumerator FadeTo(string name)
        {
            // The fade-out starts from the full target volume, not from the current one.
            float target = Settings.VolMusic * 0.6f;
            float t = 0;
            // Uses unscaled time, so the fade still runs while Time.timeScale is 0. After 0.3 of
            // the 0.6 s, volume is half the target.
            while (t < 0.6f) { _music.volume = Mathf.Lerp(target, 0, t / 0.6f); yield return null; t += Time.unscaledDeltaTime; }
            _music.clip = Clip(name);
            _music.Play();
            t = 0;
            while (t < 1.2f) { _music.volume = Mathf.Lerp(0, target, t / 1.2f); yield return null; t += Time.unscaledDeltaTime; }
            // The loop ends before t/1.2 reaches 1, so the exact target is set afterwards.
            _music.volume = target;
        }

        public void Ambient(string name)
        {
            // Restarts the clip even if it is already playing.
            _ambient.clip = Clip(name);
            _ambient.volume = Settings.VolSfx * 0.35f;
            _ambient.Play();
        }

        public void StopAmbient()
        {
            _ambient.Stop();
            _rain.Stop();
        }

        /// Sloj kiše iznad ambijenta — jačina 0..1.
        public void Rain(float amount)
        {
            // The rain clip is loaded once, on the first call.
            if (_rain.clip == null) _rain.clip = Clip("kisa");
            // The 0.01 threshold treats near-zero amounts as silence. For example, an amount of
            // 0.5 with VolSfx 1 gives a volume of 0.3.
            if (amount > 0.01f && !_rain.isPlaying) _rain.Play();
            _rain.volume = amount * Settings.VolSfx * 0.6f;
            if (amount <= 0.01f && _rain.isPlaying) _rain.Stop();
        }

        public void Play(string name, float volume = 1f, float pitch = 1f)
        {
            var c = Clip(name);
            if (c == null) return;
            // Each effect gets its own source on the persistent object, so overlapping effects do
            // not cut each other off.
            var src = gameObject.AddComponent<AudioSource>();
            src.clip = c;
            src.volume = volume * Settings.VolSfx;
            src.pitch = pitch;
            src.Play();
            // Lifetime is the clip length divided by pitch, plus a margin. A 2 s clip at pitch 0.5
            // lives 4.1 s. The 0.1 floor avoids dividing by zero or by a negative pitch.
            Destroy(src, c.length / Mathf.Max(0.1f, pitch) + 0.1f);
        }

        public void Play3D(string name, Vector3 pos, float volume = 1f, float pitch = 1f)
        {
            var c = Clip(name);
            if (c == null) return;
            // A separate object is needed because the source must sit at pos. The whole object is
            // destroyed after the same lifetime as in Play.
            var go = new GameObject("zvuk_" + name);
            go.transform.position = pos;
            var src = go.AddComponent<AudioSource>();
            src.clip = c;
            // The source is fully 3D. Volume falls linearly from 2 m to silence at 35 m.
            src.spatialBlend = 1f;
            src.rolloffMode = AudioRolloffMode.Linear;
            src.minDistance = 2f;
            src.maxDistance = 35f;
            src.volume = volume * Settings.VolSfx;
            src.pitch = pitch;
            src.Play();
            Destroy(go, c.length / Mathf.Max(0.1f, pitch) + 0.1f);
        }
    }
}
