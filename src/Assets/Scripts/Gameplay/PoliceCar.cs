/*
 * Drives a spawned police car straight at the player by setting its transform each frame. The
 * chase ends within 13 flat units of the player, after 40 seconds, or when Law.Stars reaches zero.
 * Spawn builds the car, tags its Drivable index, and attaches this component and PoliceLights.
 * When the chase ends with stars still shown, the LawRunner places two officers beside the car,
 * and only this component is removed; the car stays.
 */
using UnityEngine;

namespace DalriVan
{
    // Policijski auto: jurca igrača, iskrca policajce i nestane.
    public class PoliceCar : MonoBehaviour
    {
        private Transform _car;
        private LawRunner _runner;
        private float _life = 40f;
        private bool _done;
        private PlayerController _p;

        public static void Spawn(Vector3 pos, Vector3 playerPos, LawRunner runner)
        {
            // Prefers the open-world vehicle root and falls back to the level transform. Without
            // either, nothing spawns.
            Transform parent = OpenWorld.I != null ? OpenWorld.I.VehiclesRoot
                : (GameController.I != null ? GameController.I.level.transform : null);
            if (parent == null) return;
            var car = Vehicles.Build(new Builder(parent), pos, Random.Range(0f, 360f), "auto", 5, Random.Range(1, 99999));
            if (car == null) return;
            var d = car.GetComponent<Drivable>();
            // Random.Range with integers excludes its maximum, so the index lands in
            // 800000–800998.
            if (d) d.index = 800000 + Random.Range(0, 999);
            var pc = car.gameObject.AddComponent<PoliceCar>();
            pc._car = car;
            pc._runner = runner;
            pc._p = GameController.I.player;
            car.gameObject.AddComponent<PoliceLights>();
            Audio.I.Play3D("uzbuna", pos, 1f, 1.2f);
        }

        void Update()
        {
            if (_done || _car == null || _p == null) return;
            _life -= Time.deltaTime;
            // Height is ignored, so the 13-unit stop test is a flat distance.
            Vector3 to = _p.transform.position - _car.position; to.y = 0;
            if (to.magnitude < 13f || _life <= 0f || Law.Stars == 0)
            {
                _done = true;
                if (Law.Stars > 0 && _runner)
                {
                    var right = _car.right;
                    // Officers are placed 2.4 units to either side of the car, just above its
                    // pivot.
                    _runner.SpawnOfficer(_car.position + right * 2.4f + Vector3.up * 0.1f);
                    _runner.SpawnOfficer(_car.position - right * 2.4f + Vector3.up * 0.1f);
                }
                Destroy(this);
                return;
            }
            var dir = to.normalized;
            // izbjegni prepreku
            if (Physics.SphereCast(_car.position + Vector3.up * 0.8f, 0.9f, _car.forward,
                out var hit, 5f, ~0, QueryTriggerInteraction.Ignore)
                && hit.collider.GetComponentInParent<PoliceCar>() == null)
                dir = Quaternion.Euler(0, 55f, 0) * _car.forward;
            // Turning is capped at 80 degrees per second.
            _car.rotation = Quaternion.RotateTowards(_car.rotation,
                Quaternion.LookRotation(dir), 80f * Time.deltaTime);
            // Forward speed is 17 units per second, about 61 km/h.
            var pos = _car.position + _car.forward * 17f * Time.deltaTime;
            // Snaps to ground found from 3 units above, 8 units down. With no hit the old height
            // is kept.
            if (Physics.Raycast(pos + Vector3.up * 3f, Vector3.down, out var h2, 8f, ~0, QueryTriggerInteraction.Ignore))
                pos.y = h2.point.y + 0.05f;
            _car.position = pos;
        }
    }
}
