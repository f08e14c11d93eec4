/*
 * Every 4 seconds, starting 3 s after load, removes animals it spawned that are over 170 units
 * from the player or when the player is below -500. Then, if fewer than 7 remain, it tries up to
 * six random points 45–110 units away that are forested, at least 1 above water and outside each
 * town's radius plus 50, and spawns one animal.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalriVan
{
    // Povremeno divlje životinje u šumi, podalje od gradova.
    // Daleko od igrača se uklanjaju.
    public class Wildlife : MonoBehaviour
    {
        void Update()
        {
            _t -= Time.deltaTime;
            if (_t > 0f) return;
            _t = 4f;

            GameController gc = GameController.I;
            OpenWorld ow = OpenWorld.I;
            // The timer is already reset, so a missing reference only skips this tick.
            if (gc == null || gc.player == null || ow == null) return;

            Vector3 pp = gc.player.transform.position;

            // Ono što smo smjestili, a ostalo je daleko — nestaje.
            for (int i = _mine.Count - 1; i >= 0; i--)
            {
                if (_mine[i] == null) { _mine.RemoveAt(i); continue; }
                // 28900 is 170².
                if ((_mine[i].transform.position - pp).sqrMagnitude > 28900f || pp.y < -500f)
                {
                    Destroy(_mine[i].gameObject);
                    _mine.RemoveAt(i);
                }
            }

            if (pp.y < -500f || _mine.Count >= 7 || ow.VehiclesRoot == null) return;

            for (int i = 0; i < 6; i++)
            {
                float a = Random.Range(0f, 360f) * Mathf.Deg2Rad;
                float dist = Random.Range(45f, 110f);
                float x = pp.x + Mathf.Cos(a) * dist;
                float z = pp.z + Mathf.Sin(a) * dist;

                // Samo u šumi, iznad vode i podalje od gradova.
                if (OpenWorld.Forest(x, z) < 0.5f) continue;
                float y = ow.Height(x, z);
                if (y < OpenWorld.WaterLevel + 1f) continue;

                bool nearTown = false;
                foreach (OpenWorld.Town town in ow.Towns)
                    if ((new Vector2(x, z) - town.c).sqrMagnitude < (town.R + 50f) * (town.R + 50f))
                    { nearTown = true; break; }
                if (nearTown) continue;

                // 55% Jazavac, otherwise Porpa.
                Animal.Kind kind = Random.value < 0.55f ? Animal.Kind.Jazavac : Animal.Kind.Porpa;

                Animal animal = Animal.Spawn(ow.VehiclesRoot.parent ? ow.VehiclesRoot.parent : ow.VehiclesRoot,
                    kind, new Vector3(x, y, z), "", 1f, null, true);
                // One spawn per tick at most.
                if (animal) { _mine.Add(animal); return; }
                break; // ne uspije li — opet za četiri sekunde
            }
        }

        readonly List<Animal> _mine = new List<Animal>();
        float _t = 3f;
    }
}
