/*
 * Builds mission hints from the current objective. Steps maps the objective's item to fixed world
 * positions and reads each step's done state from GameState flags or inventory. Next picks the
 * closest unfinished step to a position. Compass turns the offset to a target into one of eight
 * direction words.
 */
using System.Collections.Generic;
using System.Linq;

namespace DalriVan {
    /// <summary>Vodič kroz misiju: koraci se izvode iz GameState.</summary>
    public static class Guide {
        public struct Step { public string text; public UnityEngine.Vector3 pos; public bool done; }
        static Step S(string t, float x, float y, float z, bool done)
            => new Step { text = t, pos = new UnityEngine.Vector3(x, y, z), done = done };

        public static List<Step> Steps(Objective o) {
            var list = new List<Step>();
            // A null objective gives an empty list, so Next returns false.
            if (o == null) return list;
            // An objective whose item matches none of these branches also gets no steps.
            if (o.item == "osigurac") {
                list.Add(S("Osigurač 1 — šumska kolibica: izađi zapadnom stazom (natpis OTVORENI SVIJET ←) do kolibe, osigurač je na podu", -100f, 0.9f, 26f, GameState.Flag("uzeto_osigurac_suma")));
                list.Add(S("Osigurač 2 — fabrika (istok): pobijedi KOMANDANTA K. i uzmi osigurač koji ispadne", 110f, 0f, -2f, GameState.Flag("uzeto_drop_komandant")));
                list.Add(S("Osigurač 3 — PRODAVNICA u gradu: avenija desno, ulaz sa strane avenije, osigurač na drvenom stolu u dnu (čuva Teški)", 30f, 1f, -112f, GameState.Flag("uzeto_osigurac_grad")));
            } else if (o.item == "kljuc_skladista") {
                list.Add(S("Garaža (istočno od vatre): ključ SKL-3 leži na stolu — čučni (Ctrl) i prikradi se stražaru", 23.6f, 0.9f, 3.5f, GameState.Has("kljuc_skladista", 1)));
            } else if (o.item == "dokumenti_projekta") {
                list.Add(S("Skladište (zapadno od vatre): otključaj željezna vrata (E) i pretraži police u dnu hale", -15f, 0f, -10f, GameState.Has("dokumenti_projekta", 1)));
            }
            return list;
        }

        /// <summary>Najbliži neizvršeni korak.</summary>
        public static bool Next(Objective o, UnityEngine.Vector3 from, out UnityEngine.Vector3 pos, out string text) {
            pos = UnityEngine.Vector3.zero; text = "";
            // Finished steps are dropped first; squared distance gives the same order as distance
            // without a square root.
            var left = Steps(o).Where(x => !x.done).OrderBy(x => (x.pos - from).sqrMagnitude).ToList();
            if (left.Count == 0) return false;
            pos = left[0].pos; text = left[0].text;
            return true;
        }

        static readonly string[] Dirs = { "sjever", "sjeveroistok", "istok", "jugoistok", "jug", "jugozapad", "zapad", "sjeverozapad" };
        public static string Compass(UnityEngine.Vector3 from, UnityEngine.Vector3 to) {
            // Z is negated so world -z counts as north, with +x at 90° as east.
            float dx = to.x - from.x, dz = -(to.z - from.z);
            // Targets closer than 3 units on the horizontal plane return "ovdje" instead of a
            // direction.
            if (new UnityEngine.Vector2(dx, dz).magnitude < 3f) return "ovdje";
            float ang = UnityEngine.Mathf.Atan2(dx, dz) * UnityEngine.Mathf.Rad2Deg; if (ang < 0) ang += 360f;
            // Each word covers a 45° sector: 350° rounds to 8, and % 8 wraps it to index 0.
            return Dirs[UnityEngine.Mathf.RoundToInt(ang / 45f) % 8];
        }
    }
}
