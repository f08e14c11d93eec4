/*
 * Builds the scene's sky, ambient light, fog, moonlight, post-processing and rain at runtime, and
 * offers static helpers that spawn fire, smoke, puddles and grass under a given parent. Create
 * makes the object, and Setup writes global RenderSettings, adds a directional moon registered as
 * RenderSettings.sun and a global Volume, and builds rain only outside the menu. Each frame Update
 * runs only when rain exists: it toggles weather on a timer, fades a rain level that drives fog,
 * rain audio and moon dimming, and fires lightning flashes with delayed thunder. The static fields
 * are read by Update and set elsewhere.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace DalriVan
{
    // Atmosfera svijeta: nebo, magla, mjesečina, poslije-obrada i kiša s grmljavinom;
    // uz to vatra, dim, lokve i trava.
    public class Atmosphere : MonoBehaviour
    {
        /// <summary>
        /// While true, Update turns off rain emission and sends rain audio at a fifth of the faded
        /// level.
        /// </summary>
        public static bool Indoors;                // kisu čuje samo ko je vani
        /// <summary>
        /// Multiplies the base fog density in Update; it has no effect while Settings.Fog is off,
        /// since density is then forced to 0.
        /// </summary>
        public static float FogScale = 1f;         // množitelj gustoće magle
        /// <summary>
        /// At 1, Update raises the moon to 1.6× and the ambient to 1.7× their base values.
        /// </summary>
        public static float WorldLight = 0f;       // 0 duga noć … 1 podne

        public Light moon;
        /// <summary>
        /// If set, the rain emitter is kept 14 units above this transform every frame.
        /// </summary>
        public Transform follow;

        /// <summary>
        /// Stays null in menu mode, and Update then returns at once, so weather, fog changes and
        /// lightning all stop.
        /// </summary>
        ParticleSystem _rain;
        bool _raining;
        /// <summary>
        /// Seconds until the next weather toggle; every SetRain call resets it to 90–200.
        /// </summary>
        float _weatherT = 60f;
        /// <summary>
        /// Counts down only while raining and is not reset when rain stops, so the countdown
        /// resumes with the next rain.
        /// </summary>
        float _lightningT = 20f;
        /// <summary>
        /// Set to 1 by a strike and reduced by 3.5 per second, so a flash lasts about 0.29 s.
        /// </summary>
        float _flash;
        /// <summary>
        /// Faded rain level in 0..1, moving 1/6 per second, so a full fade takes 6 s.
        /// </summary>
        float _rainVol;
        /// <summary>
        /// Baselines captured in Setup, so Update derives each frame's values from them instead of
        /// compounding its own output.
        /// </summary>
        float _baseMoon, _baseFog, _baseAmbient;

        /// <summary>
        /// Menu mode gives denser fog, a dimmer moon and no rain system.
        /// </summary>
        public static Atmosphere Create(Transform parent, bool menu = false)
        {
            var go = new GameObject("Atmosfera");
            go.transform.SetParent(parent, false);
            var a = go.AddComponent<Atmosphere>();
            a.Setup(menu);
            return a;
        }

        void Setup(bool menu)
        {
            // Nebo — vlastiti materijal.
            var skyMat = Resources.Load<Material>("Materijali/nebo");
            // If the material cannot be loaded, the current skybox is left as it is.
            if (skyMat) RenderSettings.skybox = skyMat;

            // Ambijent: plavo nebo, topli horizont, tamno tlo.
            RenderSettings.ambientMode = AmbientMode.Trilight;
            RenderSettings.ambientSkyColor = new Color(0.34f, 0.32f, 0.44f);
            RenderSettings.ambientEquatorColor = new Color(0.28f, 0.18f, 0.16f);
            RenderSettings.ambientGroundColor = new Color(0.12f, 0.1f, 0.09f);

            // Fog on/off is copied once here; Update later writes density 0 whenever Settings.Fog
            // is off.
            RenderSettings.fog = Settings.Fog;
            RenderSettings.fogColor = new Color(0.12f, 0.07f, 0.07f);
            RenderSettings.fogMode = FogMode.ExponentialSquared;
            // Gušća magla = manje opterećenja od udaljenih krovova i daje klimu.
            RenderSettings.fogDensity = menu ? 0.05f : 0.022f;
            RenderSettings.reflectionIntensity = 0.35f;
            // Captured after the menu choice: 0.022 in game, 0.05 in the menu.
            _baseFog = RenderSettings.fogDensity;
            _baseAmbient = 1f;

            // Mjesec-svjetlo; meke sjene ako su uključene.
            var mgo = new GameObject("Mjesec");
            mgo.transform.SetParent(transform, false);
            mgo.transform.rotation = Quaternion.Euler(50, -35, 0);
            moon = mgo.AddComponent<Light>();
            moon.type = LightType.Directional;
            moon.color = new Color(0.62f, 0.68f, 0.95f);
            moon.intensity = menu ? 0.5f : 0.8f;
            moon.shadows = Settings.Shadows ? LightShadows.Soft : LightShadows.None;
            moon.shadowStrength = 0.85f;
            _baseMoon = moon.intensity;
            // The moon serves as the scene's main directional light.
            RenderSettings.sun = moon;

            // Poslije-obrada: bloom za svjetlost, tone mapping, vinjeta, zrno filma.
            var pgo = new GameObject("ObradaSlike");
            pgo.transform.SetParent(transform, false);
            var vol = pgo.AddComponent<Volume>();
            vol.isGlobal = true;
            // The profile is created in memory, so these overrides are set here rather than stored
            // as an asset.
            var prof = ScriptableObject.CreateInstance<VolumeProfile>();
            var tm = prof.Add<Tonemapping>(true);
            tm.mode.Override(TonemappingMode.ACES);

            var bloom = prof.Add<Bloom>(true);
            // Quality 0 keeps the bloom override but sets its intensity to 0.
            bloom.intensity.Override(Settings.Quality >= 1 ? 0.9f : 0f);
            bloom.threshold.Override(0.9f);       // samo vatra i svjetla se bloomiraju, ne cijela slika
            bloom.scatter.Override(0.65f);

            var cc = prof.Add<ColorAdjustments>(true);
            cc.postExposure.Override(0.7f);
            cc.contrast.Override(14f);
            cc.saturation.Override(-8f);
            cc.colorFilter.Override(new Color(1f, 0.95f, 0.93f));

            var vig = prof.Add<Vignette>(true);
            vig.intensity.Override(0.32f);
            vig.smoothness.Override(0.45f);

            var wb = prof.Add<WhiteBalance>(true);
            wb.temperature.Override(-6f);

            // Film grain is added only at quality 2 or higher.
            if (Settings.Quality >= 2)
            {
                var grain = prof.Add<FilmGrain>(true);
                grain.intensity.Override(0.12f);
            }
            vol.profile = prof;

            if (!menu) CreateRain();
        }

        /// <summary>
        /// Post-processing is enabled only when the UberPost shader is found and supported; quality
        /// 1 and above use SMAA, otherwise FXAA.
        /// </summary>
        public static void ConfigureCamera(Camera cam)
        {
            var data = cam.GetUniversalAdditionalCameraData();
            data.renderPostProcessing = Shader.Find("Hidden/Universal Render Pipeline/UberPost") != null
                && Shader.Find("Hidden/Universal Render Pipeline/UberPost").isSupported;
            data.antialiasing = Settings.Quality >= 1 ? AntialiasingMode.SubpixelMorphologicalAntiAliasing : AntialiasingMode.FastApproximateAntialiasing;
            data.renderShadows = Settings.Shadows;
            cam.allowHDR = true;
        }

        void CreateRain()
        {
            var go = new GameObject("Kisa");
            go.transform.SetParent(transform, false);
            _rain = go.AddComponent<ParticleSystem>();
            // The new system is stopped and cleared before it is configured, so it starts only
            // through SetRain.
            _rain.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = _rain.main;
            main.loop = true;
            main.startLifetime = 0.9f;
            main.startSpeed = 24f;
            main.startSize3D = true;
            main.startSizeX = 0.02f;
            main.startSizeY = 0.6f;
            main.startSizeZ = 0.02f;
            // Mobile or quality 0 gets 600 particles at 500 per second, otherwise 4000 at 3500.
            main.maxParticles = (Settings.IsMobile || Settings.Quality == 0) ? 600 : 4000;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startColor = new Color(0.7f, 0.75f, 0.85f, 0.35f);
            var em = _rain.emission;
            em.rateOverTime = (Settings.IsMobile || Settings.Quality == 0) ? 500 : 3500;
            var shape = _rain.shape;
            shape.shapeType = ParticleSystemShapeType.Box;
            // The 44×44 box is turned flat over the follow target; at 24 units per second for 0.9
            // s a drop covers 21.6 units, more than the 14-unit height.
            shape.scale = new Vector3(44, 44, 1);
            shape.rotation = new Vector3(90, 0, 0);
            var r = go.GetComponent<ParticleSystemRenderer>();
            r.renderMode = ParticleSystemRenderMode.Stretch;
            r.velocityScale = 0.03f;
            r.lengthScale = 1;
            r.sharedMaterial = Resources.Load<Material>("Materijali/kisa");
            // The first weather is a 50/50 draw, applied instantly so the rain level jumps
            // straight to 0 or 1.
            SetRain(Random.value < 0.5f, true);
        }

        /// <summary>
        /// Records the flag even without a rain system. With instant, the level snaps; otherwise
        /// Update fades it. Each call schedules the next toggle.
        /// </summary>
        public void SetRain(bool on, bool instant = false)
        {
            _raining = on;
            if (_rain == null) return;
            if (on) _rain.Play();
            else _rain.Stop();
            if (instant) _rainVol = on ? 1 : 0;
            _weatherT = Random.Range(90f, 200f);
        }

        void Update()
        {
            if (_rain == null) return;
            if (follow) _rain.transform.position = follow.position + Vector3.up * 14f;
            _weatherT -= Time.deltaTime;
            // Inverting _raining flips the weather; SetRain then draws a new interval.
            if (_weatherT <= 0f) SetRain(!_raining);

            _rainVol = Mathf.MoveTowards(_rainVol, _raining ? 1 : 0, Time.deltaTime / 6f);
            var em = _rain.emission;
            em.enabled = !Indoors;
            Audio.I.Rain(Indoors ? _rainVol * 0.2f : _rainVol);

            // Example: base 0.022, FogScale 1 and full rain give 0.022 × 1.7 = 0.0374.
            RenderSettings.fogDensity = Settings.Fog
                ? _baseFog * FogScale * (1f + 0.7f * _rainVol) : 0f;

            // Grmljavina: munja osvijetli nebo, grom stiže malo kasnije.
            if (_raining)
            {
                _lightningT -= Time.deltaTime;
                if (_lightningT <= 0f)
                {
                    _lightningT = Random.Range(12f, 35f);
                    _flash = 1f;
                    // Thunder follows 0.6–2.5 s after the flash through Invoke by method name.
                    Invoke(nameof(Thunder), Random.Range(0.6f, 2.5f));
                }
            }
            _flash = Mathf.Max(0f, _flash - Time.deltaTime * 3.5f);
            // The sine factor swings between 0.2 and 1, so the flash flickers as it fades.
            float toneFlash = _flash * (0.6f + 0.4f * Mathf.Sin(_flash * 40f));   // blic titra
            // Example: base 0.8, WorldLight 1, full rain and no flash gives 0.8 × 1.6 × 0.5 =
            // 0.64; a fresh flash adds up to 4.
            moon.intensity = _baseMoon * (1f + 0.6f * WorldLight) * (1f - 0.5f * _rainVol) + toneFlash * 4f;
            // Ambient is not dimmed by rain and gains up to 1.5 from a flash.
            RenderSettings.ambientIntensity = _baseAmbient * (1f + 0.7f * WorldLight) + toneFlash * 1.5f;
        }

        /// <summary>
        /// Plays the "grom" clip with a fixed 0.8 and a random 0.8–1.1 argument, which varies each
        /// thunder.
        /// </summary>
        void Thunder()
        {
            Audio.I.Play("grom", 0.8f, Random.Range(0.8f, 1.1f));
        }

        // --------------------------------------------------------------- vatra

        /// <summary>Baklja, svjetiljka ili kamin — iskre, dim, treperavo svjetlo.</summary>
        public static void Fire(Transform parent, Vector3 pos, bool low)
        {
            var go = new GameObject("Vatra"); go.transform.SetParent(parent, false); go.transform.localPosition = pos;
            var ps = go.AddComponent<ParticleSystem>();
            // Stopped and cleared before configuration, then started with Play once every module
            // is set.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.startLifetime = 0.7f;
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.6f, 1.4f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.25f, 0.45f);
            // Low mode uses 40 particles at 30 per second instead of 120 at 80.
            main.maxParticles = low ? 40 : 120;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.gravityModifier = -0.15f;              // plamen se diže
            var em = ps.emission;
            em.rateOverTime = low ? 30 : 80;
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere; shape.radius = 0.18f;
            var col = ps.colorOverLifetime; col.enabled = true;
            var grad = new Gradient();
            // Colour runs from yellow to orange to dark red while alpha fades to 0 at the end of
            // life.
            grad.SetKeys(new[] { new GradientColorKey(new Color(1, 0.85f, 0.4f), 0), new GradientColorKey(new Color(1, 0.35f, 0.05f), 0.4f),
                                 new GradientColorKey(new Color(0.3f, 0.05f, 0.02f), 1) },
                new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(0.9f, 0.4f), new GradientAlphaKey(0, 1) });
            col.color = grad;
            var size = ps.sizeOverLifetime; size.enabled = true;
            // Particles grow to full size at 30% of their life and then shrink to nothing.
            size.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(new Keyframe(0, 0.6f), new Keyframe(0.3f, 1.0f), new Keyframe(1, 0.0f)));
            go.GetComponent<ParticleSystemRenderer>().sharedMaterial = Resources.Load<Material>("Materijali/vatra_cestice");
            ps.Play();

            var lgo = new GameObject("svjetlo_vatre"); lgo.transform.SetParent(go.transform, false); lgo.transform.localPosition = Vector3.up * 0.6f;
            var l = lgo.AddComponent<Light>();
            l.type = LightType.Point;
            l.color = new Color(1f, 0.5f, 0.15f);
            l.range = 10;
            // This value holds only until FireFlicker's first Update overwrites it every frame.
            l.intensity = 8;
            l.shadows = Settings.Quality >= 2 ? LightShadows.Soft : LightShadows.None;
            lgo.AddComponent<FireFlicker>();
            // The smoke is parented to the same parent, not to the fire, and starts 0.7 above the
            // fire point at 0.7 scale.
            Smoke(parent, pos + Vector3.up * 0.7f, low, 0.7f);
        }

        /// <summary>Dim iz dimnjaka ili vrha baklje.</summary>
        public static void Smoke(Transform parent, Vector3 pos, bool low, float size = 1f)
        {
            var go = new GameObject("Dim"); go.transform.SetParent(parent, false); go.transform.localPosition = pos;
            var ps = go.AddComponent<ParticleSystem>();
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.startLifetime = 5f;
            // size scales both start speed and start size.
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.6f * size, 1.2f * size);
            main.startSize = new ParticleSystem.MinMaxCurve(0.8f * size, 1.6f * size);
            main.startColor = new Color(0.25f, 0.23f, 0.22f, 0.4f);
            main.maxParticles = low ? 15 : 40;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            var em = ps.emission; em.rateOverTime = low ? 3 : 7;
            // The cone is rotated -90° about X so it points up.
            var shape = ps.shape; shape.shapeType = ParticleSystemShapeType.Cone; shape.angle = 12; shape.radius = 0.2f; shape.rotation = new Vector3(-90, 0, 0);
            var fo = ps.forceOverLifetime; fo.enabled = true; fo.x = 0.3f;        // vjetar nosi dim
            var sol = ps.sizeOverLifetime; sol.enabled = true;
            // Each puff grows from 0.4× to 1.6× its start size while its alpha falls from 0.5 to
            // 0.
            sol.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(new Keyframe(0, 0.4f), new Keyframe(1, 1.6f)));
            var col = ps.colorOverLifetime; col.enabled = true;
            var grad = new Gradient(); grad.SetKeys(new[] { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) },
                new[] { new GradientAlphaKey(0.5f, 0), new GradientAlphaKey(0, 1) });
            col.color = grad;
            go.GetComponent<ParticleSystemRenderer>().sharedMaterial = Resources.Load<Material>("Materijali/dim");
            ps.Play();
        }

        // -------------------------------------------------------------- lokve

        /// <summary>Lokva nakon kiše — plosnati disk s materijalom lokve.</summary>
        public static void Puddle(Transform parent, Vector3 pos, float r)
        {
            var p = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            // The collider is removed immediately so the disc never blocks movement.
            Object.DestroyImmediate(p.GetComponent<Collider>());
            p.name = "lokva";
            p.transform.SetParent(parent, false);
            // Lifted 0.045 above the given point to sit just over the floor.
            p.transform.localPosition = pos + Vector3.up * 0.045f;
            // Diameter 2r along X with Z at 50–90% of it gives an oval; the 2-unit cylinder is
            // flattened to 0.004 thick.
            p.transform.localScale = new Vector3(r * 2f, 0.002f, r * 2f * Random.Range(0.5f, 0.9f));
            // A 0–180° yaw covers every orientation, since an oval repeats every 180°.
            p.transform.localRotation = Quaternion.Euler(0, Random.Range(0f, 180f), 0);
            p.GetComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("Materijali/lokva");
            p.GetComponent<MeshRenderer>().shadowCastingMode = ShadowCastingMode.Off;
        }

        // -------------------------------------------------------------- trava

        /// <summary>
        /// Busen trave na podu — 3 vertexa po vlati: uska osnova, boja pomiješana
        /// (tamnozelena dolje, svjetlija gore). Sve vlati idu u zajednički mesh
        /// s jednim materijalom, bez sjena.
        ///
        /// `area` je podpravokut u metrima, `avoid` su pravokutnici na kojima
        /// trave ne smije biti.
        /// </summary>
        public static void Grass(Transform parent, Rect area, int count, List<Rect> avoid)
        {
            var mat = Resources.Load<Material>("Materijali/trava_vlati");
            var verts = new List<Vector3>();
            var tris = new List<int>();
            var cols = new List<Color>();
            var norms = new List<Vector3>();
            int made = 0, tried = 0;

            // Builds one mesh from the accumulated lists, adds it as a child object and clears the
            // lists for the next batch.
            System.Action flush = delegate()
            {
                // Keeps the final call from creating an empty object.
                if (verts.Count == 0) return;
                // 65535 je najviše što 16-bitni indeksi mogu.
                var mesh = new Mesh { indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
                mesh.SetVertices(verts); mesh.SetTriangles(tris, 0); mesh.SetColors(cols); mesh.SetNormals(norms);
                mesh.RecalculateBounds();
                var go = new GameObject("trava"); go.transform.SetParent(parent, false);
                go.AddComponent<MeshFilter>().sharedMesh = mesh;
                var r = go.AddComponent<MeshRenderer>();
                r.sharedMaterial = mat;
                r.shadowCastingMode = ShadowCastingMode.Off;
                verts.Clear(); tris.Clear(); cols.Clear(); norms.Clear();
            };

            // Stops after count blades or 4×count attempts, so a heavily blocked area yields fewer
            // blades, and a count of 0 or less makes none.
            while (made < count && tried < count * 4)
            {
                tried++;
                // The area's x and y become world X and Z.
                var xy = new Vector2(Random.Range(area.xMin, area.xMax), Random.Range(area.yMin, area.yMax));
                bool blocked = false;
                // Avoid rectangles use the same X/Z plane, and the list must not be null.
                foreach (var r in avoid) if (r.Contains(xy)) { blocked = true; break; }
                if (blocked) continue;
                made++;

                float h = Random.Range(0.25f, 0.6f);                    // visina vlati
                float w = Random.Range(0.03f, 0.06f);
                // Half a turn is enough because the base spans both ±side.
                float phase = Random.Range(0f, Mathf.PI);                // smjer osnove vlati
                var side = new Vector3(Mathf.Cos(phase), 0, Mathf.Sin(phase)) * w;
                var lean = new Vector3(Random.Range(-0.12f, 0.12f), 0, Random.Range(-0.12f, 0.12f));
                var origin = new Vector3(xy.x, 0.02f, xy.y);             // malo iznad tla

                int b = verts.Count;
                verts.Add(origin - side); verts.Add(origin + side); verts.Add(origin + Vector3.up * h + lean);
                var dark = new Color(0.07f, 0.10f, 0.04f);
                var light = new Color(0.22f, 0.27f, 0.11f) * Random.Range(0.8f, 1.2f);
                cols.Add(dark); cols.Add(dark); cols.Add(light);
                for (int i = 0; i < 3; i++) norms.Add(Vector3.up);
                // Triangles index from b, the vertex count before this blade was added.
                tris.Add(b); tris.Add(b + 2); tris.Add(b + 1);           // jedan trokut po vlati

                // Flushing above 60000 vertices caps each mesh at 20001 blades.
                if (verts.Count > 60000) flush();
            }
            flush();
        }
    }

    /// <summary>Treperenje svjetla vatre — dva sinusa različitih frekvencija.</summary>
    public class FireFlicker : MonoBehaviour
    {
        Light _l;
        float _t;
        void Start() { _l = GetComponent<Light>(); }
        void Update()
        {
            _t += Time.deltaTime;
            // Intensity swings between 5.4 and 8.6 around 7.
            _l.intensity = 7f + Mathf.Sin(_t * 11f) * 0.9f + Mathf.Sin(_t * 17.3f) * 0.7f;
        }
    }
}
