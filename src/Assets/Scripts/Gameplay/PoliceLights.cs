/*
 * Adds a roof light bar to its object, with a red lamp on the left and a blue lamp on the right,
 * and alternates their lights every quarter second.
 */
using UnityEngine;

namespace DalriVan
{
    // Plave/crvene trepćuće lampice na krovu.
    public class PoliceLights : MonoBehaviour
    {
        private Light _a, _b;
        private Renderer _ra, _rb;
        private float _t;

        void Start()
        {
            var bar = new GameObject("rampa");
            bar.transform.SetParent(transform, false);
            bar.transform.localPosition = new Vector3(0f, 1.58f, -0.1f);
            _ra = Lamp(bar, -0.3f, new Color(1, 0.1f, 0.1f), out _a);
            _rb = Lamp(bar, 0.3f, new Color(0.15f, 0.35f, 1f), out _b);
        }

        /// <summary>
        /// Builds a collider-less flat cube with an emissive material and a child Light. The light
        /// starts at intensity 0, so nothing shines until Update runs.
        /// </summary>
        private static Renderer Lamp(GameObject host, float x, Color c, out Light l)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            Destroy(go.GetComponent<Collider>());
            go.transform.SetParent(host.transform, false);
            go.transform.localPosition = new Vector3(x, 0f, 0f);
            go.transform.localScale = new Vector3(0.42f, 0.12f, 0.2f);
            var mr = go.GetComponent<MeshRenderer>();
            mr.sharedMaterial = Mats.Solid(c, 0.7f, 0f, emissive: true);
            var l2 = new GameObject("svjetlo").AddComponent<Light>();
            l2.transform.SetParent(go.transform, false);
            l2.color = c;
            l2.range = 9f;
            l2.intensity = 0f;
            l = l2;
            return mr;
        }

        void Update()
        {
            _t += Time.deltaTime;
            // In each 0.5-second period, red shines at intensity 4 for the first 0.25 seconds,
            // then blue.
            bool on = Mathf.Repeat(_t, 0.5f) < 0.25f;
            if (_a) _a.intensity = on ? 4f : 0f;
            if (_b) _b.intensity = on ? 0f : 4f;
        }
    }
}
