/*
 * Defines the world's animals: each one is built either from an imported prefab with animation
 * clips or from procedural meshes, and then moved and animated every frame. Spawn makes the
 * GameObject and picks the model, either TryLoadModel or a per-kind builder. It collects the
 * renderers and then adds a NavMeshAgent, except for Golub and free animals, plus a trigger
 * capsule. Update throttles visibility by camera distance, then hands off to pigeon flight, free
 * open-world wandering, or NavMesh behaviour (following and biting, fleeing, roaming, lying,
 * grazing). Finally it animates either the imported clips or the procedural legs, head and tail.
 * Builders must run before the agent is added, because they set the walk speed the agent copies.
 * PopulateWorld places the village's animals.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace DalriVan
{
    // --- Životinje ---
    public class Animal : Interactable
    {
        /// <summary>
        /// Kind selects the builder, the agent and collider sizes, fear radius and speeds. Jazavac
        /// and Porpa have no builder of their own, so BuildModel's default case gives them the same
        /// pigeon mesh as Golub.
        /// </summary>
        public enum Kind { Macka, Pas, Golub, Jelen, Zec, Jazavac, Porpa }
        /// <summary>
        /// Static registry shared by every Animal; it holds only currently enabled instances,
        /// because membership follows OnEnable/OnDisable.
        /// </summary>
        public static readonly List<Animal> AllAnimals = new List<Animal>();
        /// <summary>
        /// Disabling and re-enabling an animal removes it from AllAnimals and adds it back, so the
        /// list reflects active animals only.
        /// </summary>
        protected override void OnEnable() { base.OnEnable(); AllAnimals.Add(this); }
        protected override void OnDisable() { base.OnDisable(); AllAnimals.Remove(this); }
        /// <summary>
        /// Assigned by Spawn before the model is built, since TryLoadModel and BuildModel both
        /// branch on it.
        /// </summary>
        public Kind kind;
        /// <summary>
        /// Shown in prompts and messages; an empty name also leaves the GameObject named after the
        /// kind alone.
        /// </summary>
        public string displayName = "";
        /// <summary>
        /// Uniform transform scale. Values under 0.8 mark young animals: the kitten wording in
        /// Prompt and the fawn look in BuildDeer.
        /// </summary>
        public float size = 1f;
        /// <summary>
        /// When set, roaming is anchored to the mother's current position within 2.2 units instead
        /// of around _home.
        /// </summary>
        public Animal mother;
        /// <summary>
        /// Null for pigeons and free animals; Update stops before the NavMesh behaviour whenever it
        /// is null or off the mesh.
        /// </summary>
        NavMeshAgent _agent;
        public bool free; // slobodna animacija (otvoreni svijet, bez navmesha)
        /// <summary>
        /// Incremented on every procedural build, so consecutive spawns get different System.Random
        /// seeds and thus different breeds and colours.
        /// </summary>
        static int _seed = 4242;
        /// <summary>
        /// FreeUpdate's current target point and eased movement speed.
        /// </summary>
        Vector3 _fdest; float _fspeed;
        /// <summary>
        /// Filled by the procedural builders and left null with an imported model; wings exist only
        /// for the pigeon mesh and the tongue only for the dog mesh.
        /// </summary>
        Transform _body, _head, _wingL, _wingR, _tongue;
        /// <summary>
        /// Tail pivots in root-to-tip order, each parented to the previous one by AddTail.
        /// </summary>
        readonly List<Transform> _tail = new List<Transform>();
        /// <summary>
        /// All legs; the first leg's hipY sets the body height in the builders and in Animate.
        /// </summary>
        readonly List<Leg> _legs = new List<Leg>();
        /// <summary>
        /// _wait is one timer with several uses: holds, pauses between roam targets, a rest after
        /// fleeing, and a pigeon's time away. _phase is the gait phase in radians.
        /// </summary>
        Vector3 _home; float _wait, _phase;
        /// <summary>
        /// Cat petting cooldown in seconds; Update lowers it every frame, so it goes negative when
        /// idle.
        /// </summary>
        float _petCd;
        /// <summary>
        /// AddLeg raises _strideLen to its longest leg times 1.3, and the rabbit builder overrides
        /// it. _walkSpeed is set by the builder or loader, and Spawn copies it into the agent.
        /// </summary>
        float _strideLen = 0.4f, _walkSpeed = 1f;
        /// <summary>
        /// _clip is the name of the clip playing now, and PlayClip compares against it to avoid
        /// restarting. _biteCd limits dog bites; _flyT counts pigeon flight time.
        /// </summary>
        bool _visible = true; string _clip = ""; float _biteCd; float _flyT;
        /// <summary>
        /// _lie eases toward _lieTarget in Animate. Update sets the target to 1 for both Macka and
        /// Pas.
        /// </summary>
        float _lie, _lieTarget; // ležanje (mačke)
        float _graze, _grazeT; // jelen spušta glavu u travu
        float _lodT;             // koliko često provjeravamo vidljivost
        float _purrT;            // mačka prede kad se mazi
        float _lookYaw, _lookPitch; // glava prati igrača
        /// <summary>
        /// Pigeon flight velocity: horizontal away from the player, with an upward part that grows
        /// while flying.
        /// </summary>
        Vector3 _flyVel;

        /// <summary>
        /// One procedural leg: up is the hip pivot and lo the knee pivot under it. restU/restL are
        /// rest angles in degrees about local X, and phase is the gait offset in radians.
        /// </summary>
        class Leg
        {
            public Transform up, lo;
            public float phase, restU, restL, hipY;
            public bool front;
        }

        /// <summary>
        /// Only Macka and Pas can be interacted with, and not while _fleeing is set by the flee
        /// branch of Update or FreeUpdate.
        /// </summary>
        public override bool CanInteract => (kind == Kind.Macka || kind == Kind.Pas) && !_fleeing;
        /// <summary>
        /// Interaction point sits 0.3 units above the feet, scaled with size.
        /// </summary>
        public override Vector3 Point => transform.position + Vector3.up * 0.3f * size;
        /// <summary>
        /// Any kind other than Macka gets the Pas wording; CanInteract is false for those other
        /// kinds anyway.
        /// </summary>
        public override string Prompt =>
            kind == Kind.Macka ? "Pomazi " + (size < 0.8f ? "mače" : "mačku") + " (" + displayName + ")" :
            _following ? "Reci psu da ostane (" + displayName + ")" : "Pomazi psa (" + displayName + ")";

        public bool Following => _following;
        public bool Flying => _flying;
        /// <summary>
        /// True when TryLoadModel succeeded; the procedural transforms are then null.
        /// </summary>
        public bool HasImportedModel => _model != null;
        /// <summary>Trenutno odsutan (golub koji je odletio pa se još nije vratio).</summary>
        public bool Away => kind == Kind.Golub && !_flying && _wait > 0f;
        /// <summary>
        /// Reports half-lowered or more; _lie itself is a 0..1 blend.
        /// </summary>
        public bool Lying => _lie > 0.5f;
        /// <summary>Zadrži životinju na mjestu izvjesno vrijeme.</summary>
        public void Hold(float t) { if (kind == Kind.Golub) return; _wait = t; _lieTarget = 0f; if (_agent && _agent.isOnNavMesh) _agent.ResetPath(); }
        bool _following, _fleeing;

        // Poly.Pizza modeli — Assets/Resources/Zivotinje/{Macka,Pas,Golub}.glb
        Transform _model; Animation _clipAnim; bool _flying;

        /// <summary>
        /// For a cat, Jobs.OnPet is reported before the cooldown check, so a petting is reported
        /// even while the cat refuses. For a dog, each call toggles following.
        /// </summary>
        public override void Interact(PlayerController p)
        {
            if (kind == Kind.Macka)
            {
                Jobs.OnPet(this);
                if (_petCd > 0) { GameState.Say(displayName + " se protegla i gleda te. (Pomazi je opet malo kasnije.)"); return; }
                // Once the 60 s cooldown is set, repeat pets within a minute only show the refusal
                // message.
                _petCd = 60f;
                _purrT = 4f;
                // Healing is capped at MaxHealth: with Health 95 and MaxHealth 100 the result is
                // 100, not 103.
                GameState.Health = Mathf.Min(GameState.MaxHealth, GameState.Health + 8f);
                GameState.Say(displayName + " prede… Osjećaš se bolje (+8 zdravlja).");
                // Pauses roaming for 5 s, cancels lying and clears the path so the cat stays put
                // while facing the player.
                _wait = 5f; _lieTarget = 0f;
                if (_agent && _agent.isOnNavMesh) _agent.ResetPath();
                FaceTo(p.transform.position);
            }
            else if (kind == Kind.Pas)
            {
                // Following makes Update's follow branch take over, and that branch is checked
                // before fleeing.
                _following = !_following;
                _lieTarget = 0f;
                GameState.Say(_following ? displayName + " maše repom i ide za tobom. Napadat će stražare." : displayName + " ostaje ovdje.");
                // A dog told to stay roams around where it stands now, not around its spawn point.
                if (!_following) _home = transform.position;
            }
        }

        /// <summary>
        /// Returns null when a NavMesh animal finds no NavMesh within 6 units of pos, so callers
        /// must check. Pigeons and free animals keep pos unchanged.
        /// </summary>
        public static Animal Spawn(Transform parent, Kind kind, Vector3 pos, string name = "", float size = 1f, Animal mother = null, bool free = false)
        {
            if (kind != Kind.Golub && !free)
            {
                if (!NavMesh.SamplePosition(pos, out NavMeshHit nh, 6f, NavMesh.AllAreas)) return null;
                pos = nh.position;
            }
            // With an empty name the object is called just the kind; otherwise kind_name.
            var go = new GameObject(kind + (name != "" ? "_" + name : ""));
            go.transform.SetParent(parent, false);
            go.transform.position = pos;
            go.transform.rotation = Quaternion.Euler(0, Random.Range(0f, 360f), 0);
            // Scaling the root by size also scales the model and collider. TryLoadModel measures
            // against lossyScale so its target width stays proportional to size.
            go.transform.localScale = Vector3.one * size;
            var a = go.AddComponent<Animal>();
            a.kind = kind;
            a.free = free;
            a._home = pos;
            a.displayName = name;
            a.size = size;
            a.mother = mother;
            // The imported prefab is tried first; the procedural builder runs only when it fails,
            // and it consumes the next seed.
            if (!a.TryLoadModel())   // prvo Poly.Pizza model; inače proceduralni
                a.BuildModel(new System.Random(_seed++));
            // Renderers are gathered only after the model exists, so LOD visibility and SetVisible
            // cover the imported or generated meshes.
            a._rends = go.GetComponentsInChildren<Renderer>(true); // nakon modela

            if (kind != Kind.Golub && !free)
            {
                // The agent is added after the model on purpose: ag.speed copies _walkSpeed, which
                // TryLoadModel or the builder has just set.
                var ag = go.AddComponent<NavMeshAgent>();
                // Jelen gets 0.4 radius and 1.4 height, Pas 0.25 and 0.7, and every other kind
                // 0.18 and 0.4.
                ag.radius = kind == Kind.Jelen ? 0.4f : kind == Kind.Pas ? 0.25f : 0.18f;
                ag.height = kind == Kind.Jelen ? 1.4f : kind == Kind.Pas ? 0.7f : 0.4f;
                ag.speed = a._walkSpeed;
                ag.angularSpeed = 360f;
                ag.acceleration = 8f;
                ag.stoppingDistance = 0.3f;
                ag.obstacleAvoidanceType = ObstacleAvoidanceType.LowQualityObstacleAvoidance;
                ag.avoidancePriority = 70;
                a._agent = ag;
            }
            // Trigger capsule centred at half height, so its bottom sits at the root's feet level.
            var col = go.AddComponent<CapsuleCollider>();
            col.isTrigger = true;
            col.radius = kind == Kind.Jelen ? 0.5f : 0.25f;
            col.height = kind == Kind.Jelen ? 1.5f : 0.5f;
            col.center = Vector3.up * col.height / 2f;
            return a;
        }

        // ======================= MODEL =======================
        Transform Pivot(string n, Transform parent, Vector3 lp)
        {
            // Creates an empty named child at a local offset; rotating that pivot rotates every
            // mesh built under it.
            var t = new GameObject(n).transform;
            t.SetParent(parent, false);
            t.localPosition = lp;
            return t;
        }

        /// <summary>
        /// Builds a two-segment leg up from the ground. The hip height is chosen so that, at the
        /// rest angles, the paw just reaches the floor under the root.
        /// </summary>
        void AddLeg(Material m, Material paw, float x, float z, float upLen, float loLen,
            float r0, float r1, bool front, float phase, float restU, float restL, Vector3 pawSize, bool shadows = true)
        {
            // Dizajn "od tla pa nagore": kuk, bedro, koljeno, šapa — s realnim kutovima zglobova.
            const float D = Mathf.Deg2Rad;
            float aU = restU * D, aL = (restU + restL) * D;
            // Each segment's vertical reach is its length times the cosine of its cumulative
            // angle, plus 60% of the paw height. For the cat front leg (0.10, 0.10, restU 6, restL
            // -10, paw y 0.014): 0.0995 + 0.0998 + 0.0084 ≈ 0.208.
            float hipY = upLen * Mathf.Cos(aU) + loLen * Mathf.Cos(aL) + pawSize.y * 0.6f;
            var up = Pivot(front ? "noga_prednja" : "noga_zadnja", transform, new Vector3(x, hipY, z));
            var um = new ProcMesh();
            // The thigh ends at r1 × 1.12 and the shin starts at r1 × 1.1, so the two meshes
            // overlap into a knee bulge.
            um.Limb(m, Vector3.zero, new Vector3(0, -upLen, 0), r0, r1 * 1.12f);
            um.Build("but", up, shadows);
            // The knee pivot sits at the thigh's lower end under the hip pivot, so hip rotation
            // carries the shin.
            var lo = Pivot("koljeno", up, new Vector3(0, -upLen, 0));
            var lm = new ProcMesh();
            lm.Limb(m, Vector3.zero, new Vector3(0, -loLen, 0), r1 * 1.1f, r1);
            // The paw ellipsoid is centred at the shin's end, pushed forward by a quarter of its
            // depth.
            lm.Ellipsoid(paw, new Vector3(0f, -loLen, pawSize.z * 0.25f), pawSize, null, 10, 6);
            lm.Build("potkoljenica", lo, shadows);
            _legs.Add(new Leg { up = up, lo = lo, phase = phase, restU = restU, restL = restL,
                                front = front, hipY = hipY });
            // Stride length follows the longest leg: dog hind (0.21 + 0.22) × 1.3 ≈ 0.56, deer
            // hind (0.46 + 0.48) × 1.3 ≈ 1.22. The cat stays at the 0.4 default because 0.29 is
            // smaller.
            _strideLen = Mathf.Max(_strideLen, (upLen + loLen) * 1.3f);
        }

        /// <summary>
        /// Builds a chain of pivots, each a child of the previous one. The first sits at `at` in
        /// parent and each later one at -segLen along the previous local Z, so segments join end to
        /// end and rotating one bends everything behind it.
        /// </summary>
        void AddTail(Material m, Transform parent, Vector3 at, int segs, float segLen, float r0, float r1, Material tip = null)
        {
            var prev = parent; var pos = at;
            for (int i = 0; i < segs; i++)
            {
                var piv = Pivot("rep" + i, prev, pos);
                // Radii taper linearly from r0 to r1 across the whole chain. With 5 segments,
                // segment 2 runs from 40% to 60% of the way between them.
                float rA = Mathf.Lerp(r0, r1, i / (float)segs), rB = Mathf.Lerp(r0, r1, (i + 1) / (float)segs);
                var pm = new ProcMesh();
                // The tip material applies only to the last segment, and only if one is given.
                pm.Limb(i == segs - 1 && tip ? tip : m, Vector3.zero, new Vector3(0, 0, -segLen), rA, rB);
                pm.Build("rep_dio", piv, false);
                _tail.Add(piv);
                prev = piv; pos = new Vector3(0, 0, -segLen);
            }
        }

        /// <summary>
        /// Eye material: high value in the second Mats.Solid argument, 0 in the third, glow as
        /// requested.
        /// </summary>
        static Material Eye(Color c, bool glow) { return Mats.Solid(c, 0.95f, 0f, glow); }

        // ---------------- Poly.Pizza modeli s animacijama ----------------
        bool TryLoadModel()
        {
            // Looks for a prefab at Resources/Zivotinje/<Kind>; returns false when none exists, so
            // Spawn falls back to the procedural builder.
            var prefab = Resources.Load<GameObject>("Zivotinje/" + kind.ToString());
            if (prefab == null) return false;
            var inst = Object.Instantiate(prefab, transform);
            inst.name = "model";
            inst.transform.localPosition = Vector3.zero;
            inst.transform.localRotation = Quaternion.identity;
            var rends = inst.GetComponentsInChildren<Renderer>(true);
            // A prefab with no renderers is destroyed and treated as missing.
            if (rends.Length == 0) { Object.Destroy(inst); return false; }
            // Combined world bounds of every renderer, starting from the first one's box.
            Bounds b = rends[0].bounds;
            foreach (var r in rends) b.Encapsulate(r.bounds);
            // ciljana širina u svjetskim jedinicama
            float targW = kind == Kind.Macka ? 0.48f : kind == Kind.Pas ? 0.85f :
                          kind == Kind.Golub ? 0.32f : kind == Kind.Jelen ? 1.75f : 0.4f;
            // a) širina 1:1 cilju (dijelimo s lokalnom skalom roditelja)
            float curW = Mathf.Max(b.size.x, b.size.z) / Mathf.Max(0.0001f, transform.lossyScale.x);
            // Width is the larger of X and Z, divided by lossyScale to get local units, so the
            // final world width is the target times size. Example: a dog prefab 1.7 wide at size 1
            // is scaled by 0.85 / 1.7 = 0.5.
            inst.transform.localScale *= targW / Mathf.Max(0.001f, curW);
            // b) same noge stoje na podu
            b = rends[0].bounds;
            foreach (var r in rends) b.Encapsulate(r.bounds);
            inst.transform.position += Vector3.up * (transform.position.y - b.min.y);
            foreach (var r in rends) r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            _model = inst.transform;
            _clipAnim = inst.GetComponentInChildren<Animation>();
            var anim = inst.GetComponentInChildren<Animator>();
            // With root motion off, an Animator cannot move the transform that the agent or the
            // code positions.
            if (anim) anim.applyRootMotion = false;
            // Imported models get fixed walk speeds here, because the procedural builders that
            // would set them are skipped.
            _walkSpeed = kind == Kind.Macka ? 0.9f : kind == Kind.Pas ? 1.5f : kind == Kind.Jelen ? 1.3f : 1.2f;
            return true;
        }

        /// <summary>
        /// Keys are tried in priority order; the first clip whose lower-cased name contains a key
        /// wins. A clip is cross-faded and set to loop only if it differs from the current one, so
        /// calling every frame doesn't restart it. If nothing matches, the current clip keeps
        /// playing.
        /// </summary>
        void PlayClip(params string[] keys)
        {
            if (_clipAnim == null) return;
            foreach (var key in keys)
                foreach (AnimationState s in _clipAnim)
                {
                    if (!s.name.ToLowerInvariant().Contains(key)) continue;
                    if (_clip != s.name) { s.wrapMode = WrapMode.Loop; _clipAnim.CrossFade(s.name, 0.25f); _clip = s.name; }
                    return;
                }
        }


        /// <summary>
        /// Chooses a clip from speed and state. Running needs more than 2.2 × walk speed (3.3 for a
        /// dog at 1.5), walking needs more than 0.15, and idle variants depend on lying or grazing.
        /// </summary>
        void AnimateModel(float speed)
        {
            // A flying pigeon plays only flight clips; the playback-speed adjustment below is
            // skipped.
            if (kind == Kind.Golub && _flying) { PlayClip("fly", "flap"); return; }
            else if (speed > _walkSpeed * 2.2f) PlayClip("run", "gallop", "sprint", "trot", "walk");
            else if (speed > 0.15f) PlayClip("walk", "trot", "run");
            else if (_lieTarget > 0f) PlayClip("sit", "lie", "sleep", "rest", "idle");
            else if (_grazeT > 0f) PlayClip("eat", "graze", "idle");
            else PlayClip("idle", "stand", "breath");

            if (_clipAnim != null && _clip != "")
            {
                // Playback speed is speed divided by walk speed, clamped to 0.6..2.2. A dog
                // fleeing at 4 gives 2.67, clamped to 2.2; any standing animal plays at 1.
                var st = _clipAnim[_clip];
                if (st) st.speed = speed > 0.15f ? Mathf.Clamp(speed / Mathf.Max(0.3f, _walkSpeed), 0.6f, 2.2f) : 1f;
            }
        }

        void BuildModel(System.Random r)
        {
            // The body pivot sits at the root origin and carries the trunk, head and tail, but not
            // the legs.
            _body = Pivot("tijelo", transform, Vector3.zero);
            var black = Mats.Solid(new Color(0.02f, 0.02f, 0.025f), 0.9f);
            var pink = Mats.Solid(new Color(0.95f, 0.55f, 0.6f), 0.4f);
            var white = Fur.Get(new Color(0.95f, 0.94f, 0.92f), 0);
            // Golub and every kind without its own case fall to the default pigeon builder.
            switch (kind)
            {
                case Kind.Macka: BuildCat(r, black, pink, white); break;
                case Kind.Pas: BuildDog(r, black, pink, white); break;
                case Kind.Jelen: BuildDeer(r, black, white); break;
                case Kind.Zec: BuildRabbit(r, black, pink, white); break;
                default: BuildPigeon(r, black); break;
            }
        }

        // ============================== MAČKA ===============================
        void BuildCat(System.Random r, Material black, Material pink, Material white)
        {
            // Six coat variants; the eye colour is drawn before the switch, and case 3 overwrites
            // it.
            int breed = r.Next(6);
            Material fur, belly;
            bool whiteMuzzle = false; bool allWhite = false;
            Color eyeCol = r.NextDouble() < 0.5 ? new Color(0.55f, 0.95f, 0.35f) : new Color(1f, 0.78f, 0.2f);
            switch (breed)
            {
                case 0: // svijetlo-crvena (narančasta) tabby
                    fur = Fur.Get(new Color(0.95f, 0.58f, 0.22f), 1, new Color(0.72f, 0.33f, 0.08f));
                    belly = Fur.Get(new Color(1f, 0.85f, 0.65f), 0);
                    break;
                case 1: // siva mačka
                    fur = Fur.Get(new Color(0.62f, 0.62f, 0.64f), 1, new Color(0.28f, 0.28f, 0.3f));
                    belly = white; whiteMuzzle = r.NextDouble() < 0.5;
                    break;
                case 2: // crna
                    fur = Fur.Get(new Color(0.07f, 0.07f, 0.08f), 0, default, 0.3f);
                    belly = white; whiteMuzzle = true; allWhite = true;
                    break;
                case 3: // bijela, svijetlo plave oči
                    fur = white; belly = white; eyeCol = new Color(0.4f, 0.75f, 1f);
                    break;
                case 4: // trobojna
                    fur = Fur.Get(new Color(0.96f, 0.94f, 0.9f), 3, new Color(0.9f, 0.5f, 0.15f), 0.12f, new Color(0.1f, 0.09f, 0.08f));
                    belly = white;
                    break;
                default: // smeđa
                    fur = Fur.Get(new Color(0.55f, 0.43f, 0.3f), 1, new Color(0.22f, 0.16f, 0.1f));
                    belly = Fur.Get(new Color(0.85f, 0.75f, 0.6f), 0);
                    break;
            }
            // Paws take the white material only in case 2; otherwise they share the fur.
            var pawM = allWhite ? white : fur;
            // noge — detaljno: donji dio, zglob, potkoljenica, šapa
            AddLeg(fur, pawM, -0.042f, 0.12f, 0.10f, 0.10f, 0.022f, 0.016f, true, 0f, 6, -10, new Vector3(0.02f, 0.014f, 0.026f), true);
            // Front legs alternate with phases 0 and π. Hind legs use π + 0.4 and 0.4, so each
            // lags its diagonal front leg. AddLeg runs first because the trunk is placed from
            // _legs[0].hipY.
            AddLeg(fur, pawM, 0.042f, 0.12f, 0.10f, 0.10f, 0.022f, 0.016f, true, Mathf.PI, 6, -10, new Vector3(0.02f, 0.014f, 0.026f), true);
            AddLeg(fur, pawM, -0.045f, -0.12f, 0.11f, 0.11f, 0.034f, 0.016f, false, Mathf.PI + 0.40f, -25, 45, new Vector3(0.02f, 0.014f, 0.030f), true);
            AddLeg(fur, pawM, 0.045f, -0.12f, 0.11f, 0.11f, 0.034f, 0.016f, false, 0.40f, -25, 45, new Vector3(0.02f, 0.014f, 0.030f), true);
            // trup — sredina, grudi, slabine + svijetla prsa
            float hipM = _legs[0].hipY;
            // Trunk ellipsoids sit relative to the front hip height, so the body rests on the legs
            // whatever their rest angles.
            var bm = new ProcMesh();
            bm.Ellipsoid(fur, new Vector3(0, hipM + 0.01f, -0.010f), new Vector3(0.068f, 0.075f, 0.180f));
            bm.Ellipsoid(fur, new Vector3(0, hipM + 0.01f, 0.100f), new Vector3(0.064f, 0.075f, 0.085f));
            bm.Ellipsoid(fur, new Vector3(0, hipM + 0.005f, -0.12f), new Vector3(0.070f, 0.080f, 0.085f));
            // The extra belly-coloured patch is added only when whiteMuzzle is true.
            if (whiteMuzzle) bm.Ellipsoid(belly, new Vector3(0, hipM - 0.015f, 0.13f), new Vector3(0.045f, 0.06f, 0.05f));
            bm.Build("trup", _body);
            // glava — jagodice, uši, oči, brkovi, njuška, nos
            _head = Pivot("glava", _body, new Vector3(0, hipM + 0.06f, 0.16f));
            // The head pivot is a child of the body, so breathing and lying drops move it too;
            // Animate rotates it to look around.
            var hm = new ProcMesh();
            hm.Limb(fur, new Vector3(0f, -0.04f, -0.04f), new Vector3(0f, 0f, 0.02f), 0.045f, 0.040f, 10);
            hm.Ellipsoid(fur, new Vector3(0, 0.030f, 0.04f), new Vector3(0.062f, 0.055f, 0.055f));
            // Ears, inner ears, eyes and pupils are mirrored by the sign s. Each side also gets
            // three whiskers, each starting 0.006 lower and ending 0.016 lower than the one above.
            foreach (float s in new float[] { -1, 1 })
            {
                hm.Ellipsoid(fur, new Vector3(s * 0.030f, 0.012f, 0.065f), new Vector3(0.034f, 0.028f, 0.030f)); // jagodice
                hm.Limb(fur, new Vector3(s * 0.033f, 0.070f, 0.035f), new Vector3(s * 0.05f, 0.125f, 0.030f), 0.024f, 0.003f, 8, 0.35f, Vector3.forward); // uho
                hm.Limb(pink, new Vector3(s * 0.033f, 0.074f, 0.041f), new Vector3(s * 0.047f, 0.115f, 0.037f), 0.015f, 0.002f, 6, 0.25f, Vector3.forward); // unut.uho
                hm.Ellipsoid(Eye(eyeCol, true), new Vector3(s * 0.025f, 0.042f, 0.087f), new Vector3(0.0135f, 0.012f, 0.008f)); // oko
                hm.Ellipsoid(black, new Vector3(s * 0.025f, 0.042f, 0.093f), new Vector3(0.0032f, 0.0105f, 0.003f)); // zjenica (uska, mačja)
                // brkovi — po 3 s svake strane
                for (int wi = 0; wi < 3; wi++)
                    hm.Limb(Mats.Solid(new Color(0.92f, 0.92f, 0.9f), 0.5f), new Vector3(s * 0.025f, 0.008f - wi * 0.006f, 0.09f), new Vector3(s * 0.085f, 0.014f - wi * 0.016f, 0.085f), 0.0012f, 0.0006f, 4, 1f, null);
            }
            hm.Ellipsoid(belly, new Vector3(0, 0.008f, 0.083f), new Vector3(0.026f, 0.020f, 0.020f)); // njuška
            hm.Ellipsoid(pink, new Vector3(0, 0.022f, 0.1f), new Vector3(0.008f, 0.006f, 0.005f)); // nos
            hm.Build("glava_mesh", _head);
            // rep — od debljeg korijena prema tanjem vrhu
            AddTail(fur, _body, new Vector3(0, hipM + 0.03f, -0.19f), 5, 0.06f, 0.016f, 0.011f);
            // Overwrites the walk speed; an imported cat model gets its speed from TryLoadModel
            // instead. The tail is attached just before this, at the rear of the body.
            _walkSpeed = 0.9f; // sporije šuljanje
        }

        // ============================== PAS ===============================
        void BuildDog(System.Random r, Material black, Material pink, Material white)
        {
            // Five coat variants: coat for body and head, muzzle for chest, snout and paws, tan
            // for the ears.
            int breed = r.Next(5);
            Material coat, muzzle, tan;
            switch (breed)
            {
                case 0: coat = Fur.Get(new Color(0.5f, 0.33f, 0.17f), 0); muzzle = Fur.Get(new Color(0.78f, 0.6f, 0.4f), 0); tan = Fur.Get(new Color(0.35f, 0.22f, 0.12f), 0); break;
                case 1: coat = Fur.Get(new Color(0.08f, 0.07f, 0.06f), 0, default, 0.3f); muzzle = Fur.Get(new Color(0.6f, 0.38f, 0.18f), 0); tan = coat; break;
                case 2: coat = Fur.Get(new Color(0.85f, 0.66f, 0.38f), 0); muzzle = Fur.Get(new Color(0.95f, 0.85f, 0.65f), 0); tan = coat; break;
                // siva s tamnijim šarama, bijela njuška
                case 3: coat = Fur.Get(new Color(0.58f, 0.58f, 0.58f), 2, new Color(0.30f, 0.30f, 0.32f)); muzzle = white; tan = Fur.Get(new Color(0.3f, 0.3f, 0.32f), 0); break;
                default: coat = Fur.Get(new Color(0.95f, 0.93f, 0.9f), 3, new Color(0.45f, 0.28f, 0.14f)); muzzle = white; tan = Fur.Get(new Color(0.45f, 0.28f, 0.14f), 0); break;
            }
            var paw = Fur.Get(new Color(0.2f, 0.18f, 0.16f), 0);
            // noge — noga od kuka do šape
            AddLeg(coat, muzzle, -0.08f, 0.20f, 0.20f, 0.20f, 0.042f, 0.028f, true, 0f, 5, -8, new Vector3(0.034f, 0.022f, 0.045f), true);
            // Same alternating scheme as the cat, with a 0.3 hind-leg lag; the muzzle material is
            // passed as the paw material.
            AddLeg(coat, muzzle, 0.08f, 0.20f, 0.20f, 0.20f, 0.042f, 0.028f, true, Mathf.PI, 5, -8, new Vector3(0.034f, 0.022f, 0.045f), true);
            AddLeg(coat, muzzle, -0.08f, -0.21f, 0.21f, 0.22f, 0.060f, 0.028f, false, Mathf.PI + 0.30f, -22, 40, new Vector3(0.034f, 0.022f, 0.050f), true);
            AddLeg(coat, muzzle, 0.08f, -0.21f, 0.21f, 0.22f, 0.060f, 0.028f, false, 0.30f, -22, 40, new Vector3(0.034f, 0.022f, 0.050f), true);
            // trup
            float h = _legs[0].hipY;
            // Trunk placed from the front hip height h, with the lighter chest patch in front.
            var dm = new ProcMesh();
            dm.Ellipsoid(coat, new Vector3(0, h + 0.03f, 0), new Vector3(0.110f, 0.120f, 0.290f));
            dm.Ellipsoid(coat, new Vector3(0, h + 0.03f, 0.170f), new Vector3(0.115f, 0.140f, 0.140f));
            dm.Ellipsoid(coat, new Vector3(0, h + 0.03f, -0.19f), new Vector3(0.110f, 0.120f, 0.130f));
            dm.Ellipsoid(muzzle, new Vector3(0, h - 0.03f, 0.23f), new Vector3(0.08f, 0.10f, 0.07f)); // svijetla prsa
            dm.Build("trup", _body);
            // glava — njuška, nos, usta, uši, oči
            _head = Pivot("glava", _body, new Vector3(0, h + 0.10f, 0.25f));
            // The head pivot sits above the front of the trunk; the head mesh includes a neck limb
            // reaching back and down into the body.
            var dh = new ProcMesh();
            dh.Limb(coat, new Vector3(0, -0.06f, -0.06f), new Vector3(0f, 0.07f, 0.040f), 0.075f, 0.065f, 12);
            dh.Ellipsoid(coat, new Vector3(0, 0.11f, 0.08f), new Vector3(0.085f, 0.08f, 0.095f));
            dh.Limb(muzzle, new Vector3(0f, 0.085f, 0.13f), new Vector3(0f, 0.07f, 0.25f), 0.048f, 0.036f, 12);
            dh.Ellipsoid(black, new Vector3(0, 0.083f, 0.285f), new Vector3(0.022f, 0.017f, 0.014f)); // nos
            dh.Limb(Mats.Solid(new Color(0.1f, 0.08f, 0.07f), 0.3f), new Vector3(-0.025f, 0.048f, 0.22f), new Vector3(0.025f, 0.048f, 0.22f), 0.004f, 0.004f, 4); // usta
            foreach (float s in new float[] { -1, 1 })
            {
                dh.Limb(tan, new Vector3(s * 0.065f, 0.17f, 0.06f), new Vector3(s * 0.10f, 0.06f, 0.07f), 0.038f, 0.026f, 8, 0.3f, Vector3.right); // visak uha
                dh.Ellipsoid(Mats.Solid(new Color(0.15f, 0.08f, 0.04f), 0.95f), new Vector3(s * 0.038f, 0.13f, 0.155f), new Vector3(0.015f, 0.015f, 0.010f)); // oko
                dh.Ellipsoid(Mats.Solid(Color.white, 1f, 0f, true), new Vector3(s * 0.034f, 0.136f, 0.163f), new Vector3(0.004f, 0.004f, 0.003f));
            }
            dh.Build("glava_mesh", _head);
            // jezik — jasno ružičast, isplažen (aktivira ga SetActive u Animate kad dahće/igra)
            var lm = new ProcMesh();
            // The tongue is a separate object under the head so Animate can switch it on and off;
            // it casts no shadow.
            lm.Ellipsoid(pink, new Vector3(0f, 0.040f, 0.24f), new Vector3(0.022f, 0.006f, 0.040f), Quaternion.Euler(25f, 0f, 0f), 10, 6);
            _tongue = lm.Build("jezik", _head, false).transform;
            // rep
            AddTail(coat, _body, new Vector3(0, h + 0.08f, -0.30f), 4, 0.075f, 0.028f, 0.014f);
            // Walk speed for the procedural dog; the tail was attached just before at the rear.
            _walkSpeed = 1.5f;
        }

        // ============================== JELEN ===============================
        void BuildDeer(System.Random r, Material black, Material white)
        {
            // Fawns are deer spawned below size 0.8; they get the spotted coat and no antlers.
            bool fawn = size < 0.8f; // bambi
            Material coat = fawn ? Fur.Get(new Color(0.62f, 0.4f, 0.22f), 2, new Color(0.95f, 0.9f, 0.82f)) : Fur.Get(new Color(0.55f, 0.36f, 0.2f), 0);
            var tan = Fur.Get(new Color(0.3f, 0.2f, 0.12f), 0);
            var hoof = Mats.Solid(new Color(0.08f, 0.07f, 0.06f), 0.4f);
            // noge — noga + donji dio + papak
            AddLeg(coat, hoof, -0.12f, 0.42f, 0.42f, 0.46f, 0.070f, 0.030f, true, 0f, 4, -6, new Vector3(0.032f, 0.035f, 0.04f), true);
            // Deer legs are long, so hipY and the stride length come out much larger than for the
            // smaller animals.
            AddLeg(coat, hoof, 0.12f, 0.42f, 0.42f, 0.46f, 0.070f, 0.030f, true, Mathf.PI, 4, -6, new Vector3(0.032f, 0.035f, 0.04f), true);
            AddLeg(coat, hoof, -0.12f, -0.42f, 0.46f, 0.48f, 0.100f, 0.030f, false, Mathf.PI + 0.30f, -20, 34, new Vector3(0.032f, 0.035f, 0.04f), true);
            AddLeg(coat, hoof, 0.12f, -0.42f, 0.46f, 0.48f, 0.100f, 0.030f, false, 0.30f, -20, 34, new Vector3(0.032f, 0.035f, 0.04f), true);
            // trup sa bijelim trbuhom i zadnjikom
            float h = _legs[0].hipY;
            // Brown trunk with a white belly and a white rump patch at the rear.
            var jm = new ProcMesh();
            jm.Ellipsoid(coat, new Vector3(0, h + 0.10f, 0), new Vector3(0.190f, 0.230f, 0.520f));
            jm.Ellipsoid(coat, new Vector3(0, h + 0.12f, 0.36f), new Vector3(0.180f, 0.240f, 0.240f));
            jm.Ellipsoid(coat, new Vector3(0, h + 0.12f, -0.38f), new Vector3(0.190f, 0.240f, 0.220f));
            jm.Ellipsoid(white, new Vector3(0, h - 0.04f, 0.02f), new Vector3(0.130f, 0.100f, 0.400f));
            jm.Ellipsoid(white, new Vector3(0, h + 0.18f, -0.57f), new Vector3(0.060f, 0.090f, 0.04f));
            jm.Build("trup", _body);
            // vrat i glava — uši, oči, rogovi kao ProcMesh (grane s račvom)
            _head = Pivot("vrat", _body, new Vector3(0, h + 0.25f, 0.50f));
            // The pivot includes the whole neck, so pitching it (up to 95° when grazing) swings
            // neck and head down together.
            var jh = new ProcMesh();
            jh.Limb(coat, new Vector3(0, -0.05f, -0.05f), new Vector3(0f, 0.42f, 0.17f), 0.11f, 0.065f, 12);
            jh.Ellipsoid(coat, new Vector3(0, 0.48f, 0.26f), new Vector3(0.080f, 0.085f, 0.130f), Quaternion.Euler(18f, 0f, 0f));
            jh.Ellipsoid(tan, new Vector3(0, 0.43f, 0.39f), new Vector3(0.050f, 0.050f, 0.060f));
            jh.Ellipsoid(black, new Vector3(0, 0.435f, 0.445f), new Vector3(0.025f, 0.020f, 0.012f));
            foreach (float s in new float[] { -1, 1 })
            {
                jh.Limb(coat, new Vector3(s * 0.05f, 0.55f, 0.2f), new Vector3(s * 0.18f, 0.64f, 0.16f), 0.045f, 0.018f, 8, 0.35f, Vector3.forward);
                jh.Ellipsoid(black, new Vector3(s * 0.062f, 0.5f, 0.30f), new Vector3(0.016f, 0.018f, 0.014f));
                // Each side rolls its own 60% chance, so an adult may get two antlers, one, or
                // none.
                if (!fawn && r.NextDouble() < 0.6)
                {
                    // rog — grana s račvama
                    var horn = Mats.Solid(new Color(0.78f, 0.7f, 0.56f), 0.35f);
                    Vector3 h0 = new Vector3(s * 0.04f, 0.57f, 0.22f);
                    Vector3 h1 = new Vector3(s * 0.13f, 0.78f, 0.16f);     // prva račva
                    Vector3 top = new Vector3(s * 0.20f, 0.96f, 0.20f);
                    jh.Limb(horn, h0, h1, 0.018f, 0.014f, 6);
                    jh.Limb(horn, h1, top, 0.014f, 0.008f, 6);
                    jh.Limb(horn, h1, h1 + new Vector3(s * -0.02f, 0.12f, 0.1f), 0.012f, 0.006f, 6);
                    jh.Limb(horn, top, top + new Vector3(s * 0.06f, 0.12f, -0.05f), 0.009f, 0.005f, 6);
                    jh.Limb(horn, top, top + new Vector3(s * -0.03f, 0.10f, 0.06f), 0.009f, 0.005f, 6);
                }
            }
            jh.Build("glava_mesh", _head);
            _walkSpeed = 1.3f;
        }

        // ============================== ZEC ===============================
        void BuildRabbit(System.Random r, Material black, Material pink, Material white)
        {
            Color[] shades = { new Color(0.55f, 0.45f, 0.34f), new Color(0.6f, 0.6f, 0.6f), new Color(0.42f, 0.33f, 0.24f) };
            var fur = Fur.Get(shades[r.Next(shades.Length)], 0);
            // All four legs share one material, and front legs have zero rest angles. Hind legs
            // start folded (-40/60). Both front legs use phase 0 and both hind legs π, so each
            // pair moves together for hopping.
            AddLeg(fur, fur, -0.030f, 0.07f, 0.045f, 0.045f, 0.016f, 0.012f, true, 0f, 0, 0, new Vector3(0.014f, 0.010f, 0.02f), false);
            AddLeg(fur, fur, 0.030f, 0.07f, 0.045f, 0.045f, 0.016f, 0.012f, true, 0f, 0, 0, new Vector3(0.014f, 0.010f, 0.02f), false);
            AddLeg(fur, fur, -0.05f, -0.06f, 0.040f, 0.035f, 0.030f, 0.015f, false, Mathf.PI, -40, 60, new Vector3(0.02f, 0.014f, 0.055f), false);
            AddLeg(fur, fur, 0.05f, -0.06f, 0.040f, 0.035f, 0.030f, 0.015f, false, Mathf.PI, -40, 60, new Vector3(0.02f, 0.014f, 0.055f), false);
            // trup — bijeli repić
            float h = 0.10f;
            // Body height is a fixed 0.10 rather than derived from the legs.
            var jm = new ProcMesh();
            jm.Ellipsoid(fur, new Vector3(0, h + 0.03f, -0.010f), new Vector3(0.075f, 0.085f, 0.120f), Quaternion.Euler(-12f, 0f, 0f));
            foreach (float s in new float[] { -1, 1 })
                jm.Ellipsoid(fur, new Vector3(s * 0.045f, h, -0.06f), new Vector3(0.035f, 0.06f, 0.065f));
            jm.Ellipsoid(white, new Vector3(0, h + 0.06f, -0.13f), new Vector3(0.028f, 0.028f, 0.025f));
            jm.Build("trup", _body);
            // glava — ravne dugačke uši kao tanki ProcMesh limb-ovi
            _head = Pivot("glava", _body, new Vector3(0, h + 0.08f, 0.08f));
            // Long ears built as thin limbs leaning up and slightly back, with pink inner ears.
            var rh = new ProcMesh();
            rh.Ellipsoid(fur, new Vector3(0, 0.02f, 0.035f), new Vector3(0.042f, 0.042f, 0.052f));
            rh.Ellipsoid(pink, new Vector3(0, 0.012f, 0.085f), new Vector3(0.007f, 0.005f, 0.004f));
            foreach (float s in new float[] { -1, 1 })
            {
                rh.Limb(fur, new Vector3(s * 0.017f, 0.05f, 0.02f), new Vector3(s * 0.035f, 0.16f, -0.02f), 0.017f, 0.012f, 8, 0.4f, Vector3.forward);
                rh.Limb(pink, new Vector3(s * 0.017f, 0.055f, 0.026f), new Vector3(s * 0.034f, 0.15f, -0.013f), 0.011f, 0.007f, 6, 0.3f, Vector3.forward);
                rh.Ellipsoid(black, new Vector3(s * 0.032f, 0.03f, 0.060f), new Vector3(0.010f, 0.011f, 0.008f));
            }
            rh.Build("glava_mesh", _head);
            _walkSpeed = 1.2f;
            // Overrides the stride that AddLeg would otherwise have left at the 0.4 default.
            _strideLen = 0.35f;
        }

        // ============================== GOLUB ===============================
        void BuildPigeon(System.Random r, Material black)
        {
            // Four plumage types. Every type except 2 gets a separate neck sheen material.
            int type = r.Next(4);
            Material body, neck;
            switch (type)
            {
                case 0: body = Fur.Get(new Color(0.58f, 0.60f, 0.66f), 0, default, 0.3f); neck = Fur.Get(new Color(0.62f, 0.64f, 0.7f), 1, new Color(0.25f, 0.26f, 0.3f), 0.3f); break;
                case 1: body = Fur.Get(new Color(0.18f, 0.18f, 0.2f), 0, default, 0.35f); neck = Fur.Get(new Color(0.22f, 0.22f, 0.25f), 2, new Color(0.1f, 0.1f, 0.12f), 0.35f); break;
                case 2: body = Fur.Get(new Color(0.93f, 0.93f, 0.92f), 0, default, 0.3f); neck = Fur.Get(new Color(0.9f, 0.9f, 0.9f), 2, new Color(0.55f, 0.5f, 0.48f), 0.3f); break;
                default: body = Fur.Get(new Color(0.55f, 0.45f, 0.38f), 0, default, 0.3f); neck = Fur.Get(new Color(0.6f, 0.5f, 0.42f), 2, new Color(0.3f, 0.22f, 0.18f), 0.3f); break;
            }
            var neckTex = type == 2 ? body : Mats.Solid(new Color(0.2f, 0.45f, 0.4f), 0.85f, 0.55f);
            var red = Mats.Solid(new Color(0.85f, 0.38f, 0.35f), 0.3f);
            var white = Mats.Solid(new Color(0.95f, 0.95f, 0.93f), 0.3f);
            var beak = Mats.Solid(new Color(0.25f, 0.22f, 0.22f), 0.5f);
            var orange = Mats.Solid(new Color(1f, 0.5f, 0.1f), 0.9f);
            // trup: pljosnat, izdužen, lagano nagnut unazad
            var mm = new ProcMesh();
            // Trunk tilted 14° up at the front, with a tapered limb running back to form the tail.
            mm.Ellipsoid(body, new Vector3(0, 0.12f, 0), new Vector3(0.055f, 0.060f, 0.100f), Quaternion.Euler(-14f, 0f, 0f));
            mm.Limb(neck, new Vector3(0f, 0.125f, -0.08f), new Vector3(0f, 0.105f, -0.19f), 0.028f, 0.040f, 8, 0.22f, Vector3.up);
            mm.Build("trup", _body);
            // The head pivot's local position (0, 0.16, 0.07) matches the rest position that
            // BirdLocomotion writes back.
            _head = Pivot("glava", _body, new Vector3(0, 0.16f, 0.07f));
            var hm = new ProcMesh();
            hm.Ellipsoid(neckTex, new Vector3(0, 0f, 0f), new Vector3(0.038f, 0.045f, 0.038f));
            hm.Ellipsoid(body, new Vector3(0, 0.045f, 0.022f), new Vector3(0.028f, 0.028f, 0.032f));
            hm.Limb(beak, new Vector3(0f, 0.042f, 0.05f), new Vector3(0f, 0.036f, 0.073f), 0.0065f, 0.0020f, 6);
            hm.Ellipsoid(white, new Vector3(0f, 0.05f, 0.05f), new Vector3(0.006f, 0.004f, 0.006f));
            foreach (float s in new float[] { -1, 1 })
                hm.Ellipsoid(orange, new Vector3(s * 0.021f, 0.05f, 0.035f), new Vector3(0.006f, 0.006f, 0.005f));
            hm.Build("glava_mesh", _head);
            foreach (float s in new float[] { -1, 1 })
            {
                // Wing pivots are kept in _wingL/_wingR for SetWings; their meshes cast no
                // shadows.
                var wing = Pivot(s < 0 ? "krilo_l" : "krilo_d", _body, new Vector3(s * 0.050f, 0.145f, 0.035f));
                var wm = new ProcMesh();
                wm.Limb(neck, Vector3.zero, new Vector3(0, -0.02f, -0.18f), 0.035f, 0.022f, 8, 0.28f, Vector3.right);
                wm.Build("krilo_mesh", wing, false);
                if (s < 0) _wingL = wing; else _wingR = wing;
            }
            // noge crvene
            AddLeg(red, red, -0.018f, 0f, 0.030f, 0.030f, 0.005f, 0.004f, true, 0f, 0, 0, new Vector3(0.008f, 0.004f, 0.016f), false);
            // Two short legs at the body centre, alternating by phase π. They are hidden while
            // flying.
            AddLeg(red, red, 0.018f, 0f, 0.030f, 0.030f, 0.005f, 0.004f, true, Mathf.PI, 0, 0, new Vector3(0.008f, 0.004f, 0.016f), false);
        }

        /// <summary>
        /// Turns only around the vertical axis, and ignores targets within 0.1 units where the
        /// direction would be unreliable.
        /// </summary>
        void FaceTo(Vector3 p)
        {
            var d = p - transform.position; d.y = 0;
            if (d.sqrMagnitude > 0.01f) transform.rotation = Quaternion.LookRotation(d);
        }

        // ======================= RUNTIME =======================

        void Update()
        {
            // A zero or negative deltaTime, for example while paused, skips everything. Cooldown
            // timers below keep counting into negative values.
            float dt = Time.deltaTime;
            if (dt <= 0) return;
            _petCd -= dt; _biteCd -= dt; _purrT -= dt;
            var player = GameController.I ? GameController.I.player : null;
            // --- udaljenosni LOD: daleko od kamere životinja ugasi svoj vizual;
            //     puni Animate() ostaje samo u blizini.
            _lodT -= dt;
            // Visibility is rechecked every 0.4–0.6 s, randomised per animal so the checks spread
            // across frames. The cutoff is 55 units on mobile and 85 elsewhere; with no main
            // camera everything counts as visible.
            if (_lodT <= 0f)
            {
                _lodT = 0.4f + Random.value * 0.2f;
                var cam = Camera.main;
                bool v = cam == null || (cam.transform.position - transform.position).sqrMagnitude <
                         (Settings.IsMobile ? 55f * 55f : 85f * 85f);
                // While a pigeon is away, renderers are not toggled and _visible keeps its old
                // value, so the bird stays hidden until PigeonUpdate restores it.
                if (v != _visible && !(kind == Kind.Golub && _wait > 0f)) // pa dok je odsutan — nek se ne pojavi
                {
                    _visible = v;
                    foreach (var rn in _rends) if (rn) rn.enabled = v;
                }
            }
            // Pigeons and free animals have their own update paths; everything below needs a live
            // agent on the NavMesh.
            if (kind == Kind.Golub) { PigeonUpdate(dt, player); return; }
            if (free) { FreeUpdate(dt, player); return; }
            if (_agent == null || !_agent.isOnNavMesh) return;
            // With no player, a far-away point stands in, so no distance-based fear triggers.
            Vector3 pp = player ? player.transform.position : Vector3.one * 9999f;
            float dPlayer = Vector3.Distance(pp, transform.position);

            // Vehicle fear applies to every kind: driving faster than 3 within 10 units.
            bool vehicleScare = player && player.driving && Mathf.Abs(player.driving.Speed) > 3f && dPlayer < 10f;
            float scare = kind == Kind.Jelen ? 14f : kind == Kind.Zec ? 7f : kind == Kind.Macka ? 2.2f : 0f;
            bool runFast = player != null && new Vector3(player.velocity.x, 0, player.velocity.z).magnitude > 4.5f;
            // Jelen (14) and Zec (7) flee whenever the player is within their radius. Macka flees
            // only if the player is also moving faster than 4.5 horizontally within 2.2. Pas has
            // radius 0, so only vehicles scare it.
            bool fleeing = vehicleScare || (dPlayer < scare && (kind == Kind.Jelen || kind == Kind.Zec || runFast));
            // The follow branch comes before fleeing, so a following dog ignores danger.
            if (kind == Kind.Pas && _following && player)
            {
                _lieTarget = 0f;
                // štiti, napada stražare u blizini
                Enemy foe = null; float fd = 9f;
                // Targets the enemy nearest the dog within 9 units that is also within 12 of the
                // player, so the dog does not chase guards far from its owner.
                foreach (var e in Enemy.All)
                {
                    if (!e || e.IsDead) continue;
                    float d = Vector3.Distance(e.transform.position, transform.position);
                    if (d < fd && Vector3.Distance(e.transform.position, pp) < 12f) { fd = d; foe = e; }
                }
                if (foe)
                {
                    _agent.speed = 5.5f;
                    _agent.SetDestination(foe.transform.position);
                    // A bite needs a distance under 1.2 and an expired cooldown: 7 damage at most
                    // every 1.1 s.
                    if (fd < 1.2f && _biteCd <= 0f) { _biteCd = 1.1f; foe.TakeDamage(7f, transform.position); }
                }
                else
                {
                    // Catch-up speed grows with distance: 4 units away gives 4.8, limited to
                    // 1.5..6.5. The goal is 1.6 units short of the player, and the dog stops once
                    // within 2.5.
                    _agent.speed = Mathf.Clamp(dPlayer * 1.2f, 1.5f, 6.5f);
                    if (dPlayer > 2.5f) _agent.SetDestination(pp - (pp - transform.position).normalized * 1.6f);
                    else _agent.ResetPath();
                }
            }
            else if (fleeing)
            {
                // _fleeing blocks interaction. A new goal 14 (Jelen) or 6 units straight away from
                // the player is set each frame; if no NavMesh point lies within 5, the previous
                // path is kept.
                _fleeing = true;
                _lieTarget = 0f; _graze = 0f;
                _agent.speed = kind == Kind.Jelen ? 7.5f : kind == Kind.Macka ? 4.5f : kind == Kind.Zec ? 5.5f : 4f;
                Vector3 away = transform.position - pp; away.y = 0;
                Vector3 dest = transform.position + away.normalized * (kind == Kind.Jelen ? 14f : 6f);
                if (NavMesh.SamplePosition(dest, out var nh, 5f, NavMesh.AllAreas)) _agent.SetDestination(nh.position);
                // Refreshed every fleeing frame; once the danger ends, the roam branch counts this
                // down as a 2 s rest.
                _wait = 2.0f;
            }
            else
            {
                _fleeing = false;
                _wait -= dt;
                // With no path, or within 0.4 of the goal, the animal counts as arrived.
                bool arrived = !_agent.hasPath || _agent.remainingDistance < 0.4f;
                if (_wait <= 0 && arrived)
                {
                    _agent.speed = _walkSpeed;
                    // Picks a random point in a square of half-side 18 (Jelen) or 7 around home. A
                    // young animal with a mother uses 2.2 around her current position instead.
                    float roam = kind == Kind.Jelen ? 18f : 7f;
                    // mladunče se drži blizu majke
                    Vector3 anchor = mother != null ? mother.transform.position : _home;
                    if (mother != null) roam = 2.2f;
                    Vector3 pick = anchor + new Vector3(Random.Range(-roam, roam), 0, Random.Range(-roam, roam));
                    if (NavMesh.SamplePosition(pick, out var nh, 3f, NavMesh.AllAreas)) _agent.SetDestination(nh.position);
                    // The wait counts from now and includes walking time, so a long walk leaves
                    // little pause at the goal.
                    _wait = Random.Range(3f, 9f);
                    _lieTarget = 0f;
                }
                else if (arrived && _wait > 2.5f && _lieTarget == 0f)
                {
                    // Checked only when stopped with more than 2.5 s of wait left and not already
                    // lying. The chances are rolled every frame: 1.2% for a cat and 0.6% for a dog
                    // to lie down for 10–22 s, 2% for a deer to start 3–7 s of grazing.
                    if (_agent.velocity.sqrMagnitude < 0.01f)
                    {
                        // mačka ili pas povremeno legne, jelen pase
                        float roll = Random.value;
                        if (kind == Kind.Macka && roll < 0.012f) { _lieTarget = 1f; _wait = Random.Range(10f, 22f); }
                        if (kind == Kind.Pas && roll < 0.006f) { _lieTarget = 1f; _wait = Random.Range(10f, 22f); }
                        if (kind == Kind.Jelen && _grazeT <= 0f && roll < 0.020f) _grazeT = Random.Range(3f, 7f);
                    }
                }
            }

            // kad je krenuo/trči, ne može ostati ležati
            if (_agent.velocity.sqrMagnitude > 0.04f) _lieTarget = 0;
            // Just before this, any movement above 0.2 units/s cancels lying. Far animals skip
            // animation entirely. The imported path counts down _grazeT here because Animate does
            // that itself for procedural models.
            if (_visible)
            {
                if (_model != null)
                {
                    _grazeT -= dt;
                    AnimateModel(_agent.velocity.magnitude);
                }
                else Animate(dt, _agent.velocity.magnitude, player, dPlayer);
            }
        }

        /// <summary>
        /// Slobodno kretanje bez navmesha (otvoreni svijet).
        /// Životinja bježi od igrača i od vozila u pokretu.
        /// </summary>
        void FreeUpdate(float dt, PlayerController player)
        {
            // Moves without an agent over OpenWorld terrain and does nothing until OpenWorld.I
            // exists. Every kind flees within 16 (Jelen) or 9 units, or from a vehicle faster than
            // 3 within 18.
            if (OpenWorld.I == null) return;
            Vector3 pp = player ? player.transform.position : Vector3.one * 9999f;
            Vector3 p = transform.position;
            float dist = Vector3.Distance(pp, p);
            bool vehicleScare = player && player.driving && Mathf.Abs(player.driving.Speed) > 3f && dist < 18f;
            float scare = kind == Kind.Jelen ? 16f : 9f;
            bool fleeing = vehicleScare || dist < scare;
            float targetSpeed = 0f;
            if (fleeing)
            {
                Vector3 away = p - pp; away.y = 0;
                // The flee target is recomputed every frame, 12 units straight away from the
                // player.
                _fdest = p + away.normalized * 12f;
                targetSpeed = kind == Kind.Jelen ? 8f : 6f;
                _wait = 1.5f;
                _fleeing = true;
            }
            else
            {
                _fleeing = false;
                _wait -= dt;
                if (_wait <= 0f)
                {
                    // bira nasumičnu sljedeću točku i hoda prema njoj par sekundi, pa bira drugu
                    Vector2 r = Random.insideUnitCircle * (kind == Kind.Jelen ? 14f : 6f);
                    // Wander targets are random points in a disc around _home of radius 14 (Jelen)
                    // or 6, each held for 4–10 s.
                    _fdest = _home + new Vector3(r.x, 0f, r.y);
                    _wait = Random.Range(4f, 10f);
                    _fspeed = 0f;
                }
                Vector3 g = _fdest - p; g.y = 0f;
                // It walks only while more than 0.6 from the target and more than 2 s of the
                // period remain, so each period ends with a short stand.
                targetSpeed = (g.magnitude > 0.6f && _wait > 2f) ? _walkSpeed : 0f;
            }
            // Speed eases toward the target speed. At 60 fps, dt × 4 ≈ 0.067 closes about 7% of
            // the gap per frame.
            _fspeed = Mathf.Lerp(_fspeed, targetSpeed, dt * 4f); // glatko
            Vector3 gd = _fdest - p; gd.y = 0f;
            if (_fspeed > 0.05f && gd.sqrMagnitude > 0.01f)
            {
                Vector3 nxt = p + gd.normalized * _fspeed * dt;
                float ny = OpenWorld.I.Height(nxt.x, nxt.z);
                // životinje ostaju iznad razine mora — ne zalaze u more pa ne tonu
                if (ny < OpenWorld.WaterLevel + 0.3f)
                    _fdest = p - gd; // nazad čim dođe do plićine, pa da se udalji
                else
                {
                    // Height eases toward the terrain instead of snapping, which smooths small
                    // bumps. This step runs only when the next spot is above WaterLevel + 0.3;
                    // otherwise the target is mirrored behind the animal and it does not move this
                    // frame.
                    nxt.y = Mathf.Lerp(p.y, ny, dt * 10f);
                    transform.position = nxt;
                    transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(gd.normalized), dt * 6f);
                }
            }
            else transform.position = new Vector3(p.x, Mathf.Lerp(p.y, OpenWorld.I.Height(p.x, p.z), dt * 10f), p.z);
            if (_visible)
            {
                if (_model != null)
                {
                    _grazeT -= dt;
                    AnimateModel(_fspeed);
                }
                else Animate(dt, _fspeed, player, dist);
            }
        }

        /// <summary>
        /// Procedural animation. _phase advances one full cycle per stride length travelled: a dog
        /// at 1.5 with stride 0.56 gains about 16.9 rad/s, roughly 2.7 steps per second.
        /// </summary>
        void Animate(float dt, float speed, PlayerController player, float dPlayer)
        {
            float relSpeed = speed / Mathf.Max(0.3f, _walkSpeed); // 1=hod, 2=trk
            _phase += dt * speed / _strideLen * Mathf.PI * 2f;

            // pokret ima težinu: životinja ubrzava od stajanja,
            // sporo se diže na šape iz ležanja.
            float gallop = Mathf.Clamp01(speed * 2f); // 0..1: koliko se kreće
            // gallop reaches 1 at speed 0.5. run goes from 0 at relative speed 1.3 to 1 at 3. Leg
            // swing runs 22°..40° scaled by gallop; a relative speed of 2.15 gives run 0.5 and
            // 31°.
            float run = Mathf.InverseLerp(1.3f, 3f, relSpeed);      // 0..1: hod prema trku
            float swing = Mathf.Lerp(22f, 40f, run) * gallop;        // zamah nogu
            // At 1.6 per second, lying down or getting up takes about 0.6 s. Grazing only blends
            // in while nearly still, and restK smooths _lie with SmoothStep.
            _lie = Mathf.MoveTowards(_lie, _lieTarget, dt * 1.6f);          // dugo ustajanje
            _grazeT -= dt;
            _graze = Mathf.MoveTowards(_graze, _grazeT > 0 && speed < 0.2f ? 1f : 0f, dt * 1.5f);
            float restK = Mathf.SmoothStep(0, 1, _lie);  // 1 = pun ležaj
            // If there are no legs, 0.2 stands in for the hip height.
            float hipYv = _legs.Count > 0 ? _legs[0].hipY : 0.2f;

            if (kind == Kind.Zec)
            {
                // skakutanje
                float hop = Mathf.Abs(Mathf.Sin(_phase * 0.5f)) * gallop;
                // abs(sin(phase/2)) also repeats every 2π, so there is one hop per leg cycle,
                // lifting the body up to 0.09. The rabbit branch ignores lying. Legs are children
                // of the root, not the body, so their hips are raised by hand to follow the hop.
                _body.localPosition = Vector3.up * hop * 0.09f;
                _body.localRotation = Quaternion.Euler(-Mathf.Sin(_phase) * 12f * gallop, 0, 0);
                foreach (var l in _legs)
                {
                    float s = Mathf.Sin(_phase) * gallop;
                    l.up.localPosition = new Vector3(l.up.localPosition.x, l.hipY + hop * 0.09f, l.up.localPosition.z);
                    l.up.localRotation = Quaternion.Euler(l.restU + (l.front ? -35f : 40f) * s, 0, 0);
                    l.lo.localRotation = Quaternion.Euler(l.restL * (1 - Mathf.Abs(s) * 0.7f), 0, 0);
                }
            }
            else
            {
                // četveronošci: disanje (s mačjim predenjem), spuštanje pri ležanju, hod
                float breath = Mathf.Sin(_phase * 2f) * 0.012f * gallop * hipYv * 5f;
                // Breathing from gait only happens while moving. breathG pulses the body's X/Y
                // scale from Time.time, faster and deeper while purring (9 rad/s, amplitude 0.005
                // instead of 2.2 and 0.003).
                float breathG = Mathf.Sin(Time.time * (_purrT > 0 ? 9f : 2.2f)) * (0.003f + (_purrT > 0 ? 0.002f : 0f));
                // Fully lying lowers the body by 72% of the hip height.
                float drop = restK * hipYv * 0.72f;
                _body.localPosition = Vector3.up * (breath - drop);
                _body.localScale = new Vector3(1 + breathG * 4, 1 + breathG * 4, 1);
                _body.localRotation = Quaternion.Euler(
                    Mathf.Sin(_phase) * 1.5f * gallop, Mathf.Sin(_phase) * 2.5f * gallop, 0);
                foreach (var l in _legs)
                {
                    float off = _phase + l.phase;
                    // The upper leg swings with sin. The knee bends only in the half-cycle where
                    // cos > 0: front legs bend forward, hind legs back.
                    float s = Mathf.Sin(off), fwd = Mathf.Cos(off);
                    float uT = l.restU + s * swing;
                    float loT = l.restL + (l.front
                        ? Mathf.Max(0f, fwd) * swing * 1.4f                    // prednja se savija naprijed
                        : -Mathf.Max(0f, fwd) * swing * 0.9f);                 // mah iza
                    // ležanje: noge se podvuku pod tijelo
                    float uL = l.front ? -82f : -95f;
                    // Lying targets tuck the legs under the body (front -82°/0°, hind -95°/165°),
                    // blended in by restK.
                    float loL = l.front ? 0f : 165f;
                    uT = Mathf.Lerp(uT, uL, restK);
                    loT = Mathf.Lerp(loT, loL, restK);
                    // spust nogu kako se tijelo spušta pri ležanju
                    l.up.localPosition = new Vector3(l.up.localPosition.x, l.hipY - drop * (l.front ? 0.92f : 0.95f), l.up.localPosition.z);
                    l.up.localRotation = Quaternion.Euler(uT, 0f, 0);
                    l.lo.localRotation = Quaternion.Euler(loT, 0f, 0);
                }
            }

            if (_head != null)
            {
                bool headBob = kind == Kind.Pas;
                // The idle glance is offset by position.x so neighbours do not move in step, and
                // it fades out as gallop rises.
                float lookYaw = Mathf.Sin(Time.time * 0.4f + transform.position.x) * 18f * (1f - gallop);
                float lookPitch = Mathf.Sin(Time.time * 0.3f) * 5f;

                if (player && dPlayer < 7f && !_fleeing)
                {
                    // Within 7 units and not fleeing, the head aims at the main camera, or at the
                    // player's eye height without one. Yaw is clamped to ±65°. Pitch is clamped to
                    // -35..25, where negative tilts the head up.
                    Vector3 local = transform.InverseTransformPoint((Camera.main ? Camera.main.transform.position : player.transform.position + Vector3.up * 1.6f));
                    Vector3 hl = _head.localPosition;
                    Vector3 d = local - hl;
                    lookYaw = Mathf.Clamp(Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg, -65f, 65f);
                    lookPitch = Mathf.Clamp(-Mathf.Atan2(d.y, new Vector2(d.x, d.z).magnitude) * Mathf.Rad2Deg, -35, 25);
                }
                if (kind == Kind.Jelen)
                {
                    // jelen spušta glavu u travu
                    lookPitch = Mathf.Lerp(lookPitch, 95f, _graze);
                    // Grazing blends pitch toward 95° (head down) and removes yaw.
                    lookYaw *= (1f - _graze);
                }
                if (restK > 0.5f && kind == Kind.Macka) lookPitch += 8f; // ležeća mačka ispravlja glavu
                // Both angles are smoothed at dt × 3. The dog's head bob is added to the pitch
                // target before smoothing.
                _lookYaw = Mathf.LerpAngle(_lookYaw, lookYaw, dt * 3f);
                _lookPitch = Mathf.LerpAngle(_lookPitch, lookPitch + (headBob ? Mathf.Sin(_phase * 2f) * 3f * gallop : 0f), dt * 3f);
                _head.localRotation = Quaternion.Euler(_lookPitch, _lookYaw, 0f);
            }
            // The tongue shows when the animal is nearly still, running, or following; with no
            // tongue built, this does nothing.
            if (_tongue) _tongue.gameObject.SetActive(gallop < 0.2f || run > 0.5f || _following);

            // rep: pas maše, ostali ga njišu
            for (int i = 0; i < _tail.Count; i++)
            {
                // Pitch rx and yaw ry for each tail segment; the root segment (i == 0) sets the
                // overall lift.
                float rx, ry;
                if (kind == Kind.Pas)
                {
                    // A dog wags when following, near the player or standing: root raised 35°, 13
                    // rad/s with 28° swing, otherwise 10° and 3 rad/s. Each segment lags 0.5 rad.
                    bool wag = _following || (player && dPlayer < 4f) || gallop < 0.2f;
                    rx = i == 0 ? (wag ? 35f : 10f) : 8f;
                    ry = Mathf.Sin(Time.time * (wag ? 13f : 3f) - i * 0.5f) * (wag ? 28f : 10f);
                }
                else
                {
                    // Other tails rise from -20° standing to 70° moving and drop 60° when lying.
                    // The sway grows by 4° per segment, with an 18° sideways offset while lying.
                    float baseRx = Mathf.Lerp(-20f, 70f, gallop);
                    baseRx -= restK * 60f;                                       // pod trbuhom
                    rx = i == 0 ? baseRx : Mathf.Lerp(10f, -14f, gallop) + (i == _tail.Count - 1 ? -10f * gallop : 0f);
                    if (i > 0) rx -= restK * 10f;                                // lagano nadole
                    ry = Mathf.Sin(Time.time * 1.3f - i * 0.7f) * (8f + i * 4f) + (restK > 0.5f ? 18f : 0f);
                }
                // The pitch is applied in the segment's frame first, then yaw, so the sway follows
                // the raised tail.
                _tail[i].localRotation = Quaternion.AngleAxis(ry, Vector3.up) * Quaternion.AngleAxis(rx, Vector3.right);
            }
        }

        // -------- Golub: poleti kad ga potjeraš --------

        void PigeonUpdate(float dt, PlayerController player)
        {
            // While flying, upward velocity grows by 2 units/s² and the bird faces its horizontal
            // direction. The imported model takes the flight clip; the procedural body tilts with
            // flapping wings.
            if (_flying)
            {
                _flyT += dt;
                _flyVel += Vector3.up * 2f * dt;
                transform.position += _flyVel * dt;
                if (_flyVel.sqrMagnitude > 0.1f) transform.rotation = Quaternion.LookRotation(new Vector3(_flyVel.x, 0, _flyVel.z));
                float flap = Mathf.Sin(Time.time * 30f) * 55f;
                SetWings(1f, flap);
                // uvezeni model ima svoju animaciju leta
                if (_model != null) { AnimateModel(0f); }
                else _body.localRotation = Quaternion.Euler(-10, 0, 0);
                // nakon par sekundi vrati se kući, skriven
                if (_flyT > 6f)
                {
                    // After 6 s it lands back within 1.5 units of home, hidden for 25 s. This is
                    // the window Away reports and the LOD check leaves alone.
                    _flying = false;
                    _flyT = 0;
                    SetWings(0f, 0f);
                    transform.position = _home + new Vector3(Random.Range(-1.5f, 1.5f), 0, Random.Range(-1.5f, 1.5f));
                    _wait = 25f; // nestaje neko vrijeme pa dolazi opet
                    SetVisible(false);
                }
                return;
            }
            // When the away time ends, the last LOD state is reapplied rather than forcing the
            // bird visible.
            if (_wait > 0) { _wait -= dt; if (_wait <= 0) SetVisible(_visible); return; }

            Vector3 pp = player ? player.transform.position : Vector3.one * 9999f;
            float d = Vector3.Distance(pp, transform.position);
            // It takes off within 4.5 units, or within 12 whenever the player has a vehicle
            // reference, at any speed.
            if (d < 4.5f || (player && player.driving && d < 12f))
            {
                _flying = true; _flyT = 0;
                Vector3 away = transform.position - pp; away.y = 0;
                // Launch speed is 3–5 units/s away from the player plus 2.5–4 upward.
                _flyVel = away.normalized * Random.Range(3f, 5f) + Vector3.up * Random.Range(2.5f, 4f);
                foreach (var l in _legs) l.up.gameObject.SetActive(false);
                return;
            }
            // Legs are re-enabled every grounded frame after a flight hid them. Birds outside LOD
            // range stop here, so they neither walk nor animate.
            foreach (var l in _legs) l.up.gameObject.SetActive(true);
            if (!_visible) return;
            _phase += dt;
            // uvezeni model: šetnja, a animaciju daje sam model
            if (_model != null)
            {
                // Walking happens while a sine of phase, offset by position.z, is above 0.6 (about
                // 30% of the time). The bird turns straight back toward home once more than 3
                // units away.
                bool walkP = Mathf.Sin(_phase * 0.7f + transform.position.z) > 0.6f;
                if (walkP)
                {
                    transform.position += transform.forward * dt * 0.28f;
                    transform.Rotate(0, Mathf.Sin(_phase * 1.3f) * 60f * dt, 0);
                    if (Vector3.Distance(transform.position, _home) > 3f) transform.rotation = Quaternion.LookRotation(_home - transform.position);
                }
                // 0.3 is above the 0.15 walk threshold, so the imported model plays its walk clip.
                AnimateModel(walkP ? 0.3f : 0f);
                return;
            }
            BirdLocomotion(dt);
        }

        // -------- kretanje ptice: šepur-šepur s kimanjem, kljucanje na mjestu --------
        void BirdLocomotion(float dt)
        {
            // Same walk rule as the imported branch. When not walking, pecking pitches the body up
            // to 30° at a faster rate offset by position.x.
            bool walk = Mathf.Sin(_phase * 0.7f + transform.position.z) > 0.6f;
            float peck = walk ? 0f : Mathf.Max(0f, Mathf.Sin(_phase * 4f + transform.position.x));
            _body.localRotation = Quaternion.Euler(peck * 30f, 0, 0);
            SetWings(0f, 0f);
            if (walk)
            {
                transform.position += transform.forward * dt * 0.28f;
                transform.Rotate(0, Mathf.Sin(_phase * 1.3f) * 60f * dt, 0);
                if (Vector3.Distance(transform.position, _home) > 3f) transform.rotation = Quaternion.LookRotation(_home - transform.position);
                // The nod is a sawtooth over each cycle: the head moves forward in the first 35%
                // and back over the rest, up to 0.025 units.
                float kimanje = Mathf.Repeat(_phase * 3.2f, 1f);
                float kim = kimanje < 0.35f ? kimanje / 0.35f : 1f - (kimanje - 0.35f) / 0.65f;
                _head.localPosition = new Vector3(0, 0.16f, 0.07f + kim * 0.025f);
                // Leg swing runs at 20× phase. When not walking, the head returns to the rest
                // position used in BuildPigeon.
                foreach (var l in _legs) l.up.localRotation = Quaternion.Euler(Mathf.Sin(_phase * 20f + l.phase) * 30f, 0f, 0f);
            }
            else
                _head.localPosition = new Vector3(0, 0.16f, 0.07f);
        }

        /// <summary>
        /// open blends from the built pose (0) to the spread pose (1). The spread pose is a 90°
        /// roll, then ±80° yaw outward, then the flap angle about forward, mirrored per side.
        /// Missing wings are skipped.
        /// </summary>
        void SetWings(float open, float flap)
        {
            for (int s = 0; s < 2; s++)
            {
                var w = s == 0 ? _wingL : _wingR;
                if (w == null) continue;
                float dir = s == 0 ? -1f : 1f;
                var target = Quaternion.AngleAxis(flap * dir, Vector3.forward) * Quaternion.AngleAxis(-dir * 80f, Vector3.up) * Quaternion.AngleAxis(90f, Vector3.forward);
                w.localRotation = Quaternion.Slerp(Quaternion.identity, target, open);
            }
        }

        /// <summary>
        /// Collected in Spawn after the model exists. SetVisible and the LOD check skip destroyed
        /// entries.
        /// </summary>
        Renderer[] _rends;
        void SetVisible(bool v)
        {
            foreach (var r in _rends) if (r) r.enabled = v;
        }

        // ---------- Punjenje svijeta ----------
        public static void PopulateWorld(Transform parent)
        {
            // Places all animals under one new "Zivotinje" root. Every call uses Spawn and skips
            // NavMesh kinds whose spot has no NavMesh.
            var root = new GameObject("Zivotinje").transform;
            root.SetParent(parent, false);
            string[] catNames = { "Mici", "Garo", "Maza", "Tigrić", "Luna", "Šapica", "Đilda", "Cica" };
            string[] kittenNames = { "Mrvica", "Pahulja", "Bubica", "Zvrk", "Kiki", "Lola" };
            string[] dogNames = { "Žućo", "Garov", "Bobi", "Šarko" };
            // mačke — po zaseoku, uz kuće
            var catSpots = new Vector3[] {
                new Vector3(-8, 0, 4), new Vector3(12, 0, -10), new Vector3(-20, 0, -14), new Vector3(4, 0, 14),
                new Vector3(-12, 0, -95), new Vector3(20, 0, -130), new Vector3(-40, 0, -60), new Vector3(40, 0, -150) };
            // Shared kitten-name counter: three cats get two kittens each, so each of the six
            // kitten names is used once.
            int ki = 0;
            for (int i = 0; i < catSpots.Length; i++)
            {
                var cat = Spawn(root, Kind.Macka, catSpots[i], catNames[i % catNames.Length]);
                // If a cat fails to spawn, its kittens are skipped, because they need it as
                // mother.
                if (cat == null) continue;
                // uz neke mačke po dvoje mačića
                if (i == 0 || i == 2 || i == 4)
                    for (int k = 0; k < 2; k++)
                        Spawn(root, Kind.Macka, catSpots[i] + new Vector3(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f)), kittenNames[ki++ % kittenNames.Length], 0.55f, cat);
            }
            // psi
            var dogSpots = new Vector3[] {
                new Vector3(16, 0, 8), new Vector3(-4, 0, -70), new Vector3(30, 0, -110), new Vector3(70, 0, 10) };
            // One dog per name; the spot and name arrays have the same length.
            for (int i = 0; i < dogSpots.Length; i++)
                Spawn(root, Kind.Pas, dogSpots[i], dogNames[i]);
            // golubovi — na polju i ispred crkve
            foreach (var c in new[] { new Vector3(2, 0.02f, -2), new Vector3(-3, 0.02f, -100), new Vector3(10, 0.02f, -140), new Vector3(-18, 0.02f, 10) })
                for (int i = 0; i < 7; i++)
                    Spawn(root, Kind.Golub, c + new Vector3(Random.Range(-2f, 2f), 0, Random.Range(-2f, 2f)));
            // jeleni u lugu — neki s mladuncem
            foreach (var c in new[] { new Vector3(-100, 0, 0), new Vector3(-80, 0, 50), new Vector3(-120, 0, -30), new Vector3(-90, 0, 30), new Vector3(-110, 0, 60) })
            {
                // Four pigeon flocks of seven are placed first, within ±2 of each centre and kept
                // at the given height because pigeons skip NavMesh snapping. Each deer then has a
                // 60% chance of a size 0.6 fawn beside it.
                var deer = Spawn(root, Kind.Jelen, c);
                // The fawn's mother is the deer just spawned, so it roams within 2.2 of her.
                if (deer && Random.value < 0.6f) Spawn(root, Kind.Jelen, c + new Vector3(1.5f, 0, 1), "", 0.6f, deer);
            }
            // zečevi po poljima uz selo
            foreach (var c in new[] { new Vector3(-95, 0, 10), new Vector3(-70, 0, 40), new Vector3(-115, 0, -10),
                                      new Vector3(-85, 0, -20), new Vector3(-22, 0, 16), new Vector3(20, 0, 16) })
                Spawn(root, Kind.Zec, c);
        }
    }
}
