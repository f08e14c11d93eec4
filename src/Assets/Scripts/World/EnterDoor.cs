/*
 * Provides three interactable building pieces: entry doors that pass the player into
 * Interior.Enter, exit doors that call Interior.Exit, and counter characters that run a
 * caller-supplied talk callback. Each Create factory builds a GameObject at a world pose, attaches
 * the component and fills its fields. Clerk builds its model, collider and name tag in Start, not
 * in Create, so fields the caller sets after Create (model, marker, tagColor, chatting) still take
 * effect. Clerk.Update does nothing until Start has created the animator.
 */
using UnityEngine;

namespace DalriVan
{
    /// <summary>Vrata koja vode u unutrašnjost interijera.</summary>
    public class EnterDoor : Interactable
    {
        public PlaceKind kind;
        public string placeName = "";
        public int seed;

        /// <summary>
        /// Dom and Stan get fixed texts. Every other kind shows placeName, so an empty name yields
        /// just "Uđi: ".
        /// </summary>
        public override string Prompt => kind == PlaceKind.Dom ? "Uđi u kuću" : kind == PlaceKind.Stan ? "Uđi u zgradu" : $"Uđi: {placeName}";
        public override Vector3 Point => transform.position + Vector3.up * 1.1f;

        public override void Interact(PlayerController p)
        {
            // The spawn point is 1.3 units along the door's forward axis. It is passed along with
            // the door's yaw.
            Interior.Enter(kind, placeName, seed, transform.position + transform.forward * 1.3f, transform.eulerAngles.y, p);
        }

        public static EnterDoor Create(Transform parent, Vector3 worldPos, float yaw, PlaceKind kind,
            string name, int seed, bool visual = true)
        {
            var go = new GameObject("vrata_" + name);
            // worldPositionStays is true and the world pose is assigned right after, so the
            // parent's transform does not offset worldPos or yaw.
            go.transform.SetParent(parent, true);
            go.transform.position = worldPos;
            go.transform.rotation = Quaternion.Euler(0, yaw, 0);
            var ed = go.AddComponent<EnterDoor>();
            ed.kind = kind; ed.placeName = name; ed.seed = seed;
            if (visual)
            {
                var pm = new ProcMesh();
                // proceduralna vrata: tamni okvir, krilo vrata, svijetli natpis iznad
                var mw = Mats.Solid(new Color(0.12f, 0.12f, 0.13f), 0.5f, 0.4f);
                // Homes and flats share one material. Every other kind gets a second, lighter
                // material with a true flag.
                var mt = kind == PlaceKind.Dom || kind == PlaceKind.Stan
                         ? Mats.Solid(new Color(0.3f, 0.18f, 0.1f), 0.3f)
                         : Mats.Solid(new Color(0.9f, 0.75f, 0.45f), 0.9f, 0, true);
                // Local z offsets rise from -0.02 (frame) to 0.06 (leaf), 0.09 (strip) and 0.2
                // (sign). Each layer sits in front of the previous one along the door's forward
                // axis.
                pm.Box(mw, new Vector3(0, 1.25f, -0.02f), new Vector3(1.9f, 2.6f, 0.14f));   // okvir
                pm.Box(mt, new Vector3(0, 1.2f, 0.06f), new Vector3(1.5f, 2.3f, 0.05f));     // vrata
                pm.Box(mw, new Vector3(0, 1.2f, 0.09f), new Vector3(0.06f, 2.3f, 0.02f));    // stranica
                pm.Box(Mats.Solid(new Color(1f, 0.9f, 0.7f), 0.6f, 0, true), new Vector3(0, 2.75f, 0.2f), new Vector3(0.5f, 0.08f, 0.25f)); // natpis
                pm.Build("vrata_mesh", go.transform, false);

                // natpis iznad vrata — samo biznisi
                if (kind != PlaceKind.Stan && kind != PlaceKind.Dom)
                {
                    // Hotel, Policija and Agencija take their colour from Poi.Col. Any kind not
                    // listed falls back to yellow.
                    Color tc = kind switch
                    {
                        PlaceKind.Hotel => Poi.Col(kind),
                        PlaceKind.Autoskola => new Color(1f, 0.45f, 0.45f),
                        PlaceKind.AutoSalon => new Color(0.4f, 0.75f, 1f),
                        PlaceKind.Kafana => new Color(1f, 0.6f, 0.25f),
                        PlaceKind.Kladionica => new Color(0.3f, 1f, 0.4f),
                        PlaceKind.Policija => Poi.Col(kind),
                        PlaceKind.Agencija => Poi.Col(kind),
                        _ => new Color(1f, 0.9f, 0.4f),
                    };
                    var nw = new GameObject("natpis_ulaza");
                    nw.transform.SetParent(go.transform, false);
                    nw.transform.localPosition = new Vector3(0, 3.3f, 0.25f);
                    // The 180° turn makes the TextMesh readable from the door's forward side, the
                    // side the boxes protrude toward.
                    nw.transform.localRotation = Quaternion.Euler(0, 180, 0);
                    var tm = nw.AddComponent<TextMesh>();
                    tm.text = name.ToUpperInvariant();
                    tm.fontSize = 64;
                    // Short names are capped at 0.05. For example, 8 characters gives
                    // 3.6/8·0.12+0.02 = 0.074, which becomes 0.05. The cap holds up to about 14
                    // characters. At 20 characters the size is 0.0216+0.02 = 0.0416, and very long
                    // names approach 0.02.
                    tm.characterSize = Mathf.Min(0.05f, 3.6f / Mathf.Max(8, name.Length) * 0.12f + 0.02f);
                    tm.anchor = TextAnchor.MiddleCenter;
                    tm.color = tc;
                }
            }
            return ed;
        }
    }

    /// <summary>Vrata za izlaz (u unutrašnjosti).</summary>
    public class ExitDoor : Interactable
    {
        public override string Prompt => "Izađi napolje";
        public override Vector3 Point => transform.position + Vector3.up * 1.0f;
        public override void Interact(PlayerController p) => Interior.Exit(p);
    }

    /// <summary>Animiran lik za šalterom ili blagajnom s kojim se može razgovarati.</summary>
    public class Clerk : Interactable
    {
        public string title = "";
        public string prompt = "Razgovaraj";
        public string model = "Mirza";
        public string marker = "";
        public Color cloth = Color.white, hair = Color.white;
        public Color tagColor = new Color(0.9f, 0.95f, 1f);
        /// <summary>
        /// Keeps the talking animation on and stops Update from turning the clerk. Interact still
        /// snaps the clerk to face the player.
        /// </summary>
        public bool chatting;   // priča i ne okreće se prema igraču
        public System.Action<PlayerController> onTalk;
        CharacterAnim _anim;

        public override string Prompt => prompt;
        public override Vector3 Point => transform.position + Vector3.up * 1.2f;

        public override void Interact(PlayerController p)
        {
            // Turns toward the player before the callback runs. A null onTalk just skips the
            // callback.
            FaceTo(p.transform.position);
            onTalk?.Invoke(p);
        }

        public static Clerk Create(Transform parent, Vector3 worldPos, float yaw, string title,
            string prompt, System.Action<PlayerController> talk, bool female = false)
        {
            var go = new GameObject("lik_" + title);
            go.transform.SetParent(parent, true);
            go.transform.position = worldPos;
            go.transform.rotation = Quaternion.Euler(0, yaw, 0);
            var cl = go.AddComponent<Clerk>();
            cl.title = title; cl.prompt = prompt; cl.onTalk = talk;
            cl.model = female ? "Lejla" : "Mirza";
            // The integer Random.Range excludes its upper bound, so 0..5 covers all six cloth
            // colours and 0..3 covers all four hair colours.
            cl.cloth = new[] {
                new Color(0.95f, 0.35f, 0.3f), new Color(0.3f, 0.55f, 0.95f),
                new Color(0.35f, 0.8f, 0.45f), new Color(0.95f, 0.8f, 0.3f),
                new Color(0.7f, 0.45f, 0.9f), new Color(0.45f, 0.45f, 0.5f)
            }[Random.Range(0, 6)];
            cl.hair = new[] {
                new Color(0.35f, 0.3f, 0.28f), new Color(0.75f, 0.55f, 0.4f),
                new Color(1f, 0.9f, 0.6f), Color.white
            }[Random.Range(0, 4)];
            return cl;
        }

        void Start()
        {
            _anim = gameObject.AddComponent<CharacterAnim>();
            // Falls back to "Amar" when no prefab exists at Resources/Likovi/<model>.
            if (Resources.Load<GameObject>("Likovi/" + model) != null) _anim.Load(model);
            else _anim.Load("Amar");
            Pedestrian.TintModel(_anim.model, cloth, hair);
            // Hitbox
            var col = gameObject.AddComponent<CapsuleCollider>();
            // A 1.8 height centred at 0.9 spans from the feet to 1.8 units up.
            col.height = 1.8f; col.radius = 0.3f;
            col.center = Vector3.up * 0.9f;
            // oznaka s imenom iznad glave, uvijek okrenuta kameri
            if (title != "")
            {
                var nw = new GameObject("ime");
                nw.transform.SetParent(transform, false);
                nw.transform.localPosition = Vector3.up * 2.05f;
                var tm = nw.AddComponent<TextMesh>();
                tm.text = (marker != "" ? marker + " " : "") + title;
                tm.characterSize = 0.035f; tm.fontSize = 48;
                tm.anchor = TextAnchor.MiddleCenter;
                tm.color = tagColor;
                nw.AddComponent<Billboard>();
            }
            if (chatting) _anim.SetTalk(true);
        }

        void FaceTo(Vector3 p)
        {
            var dir = p - transform.position;
            dir.y = 0;
            // The 0.01 squared-length threshold, about 0.1 units, avoids LookRotation on a zero
            // vector when the player stands on the clerk.
            if (dir.sqrMagnitude > 0.01f) transform.rotation = Quaternion.LookRotation(dir);
        }

        void Update()
        {
            // Returns early until Start has created _anim.
            if (_anim == null) return;
            _anim.Set(0f, true, 0f);                // miruje
            // lagano se okreće prema igraču kad ne priča
            var pl = GameController.I ? GameController.I.player : null;
            if (pl && !chatting)
            {
                float d = (pl.transform.position - transform.position).sqrMagnitude;
                // 16 is 4 squared, so the clerk only turns toward a player within 4 units.
                if (d < 16f)
                {
                    var dir = pl.transform.position - transform.position; dir.y = 0;
                    if (dir.sqrMagnitude > 0.01f)
                        transform.rotation = Quaternion.Slerp(transform.rotation,
                            Quaternion.LookRotation(dir), Time.deltaTime * 4);
                }
            }
        }
    }
}
