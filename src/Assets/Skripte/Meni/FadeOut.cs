/*
 * Waits delay seconds of unscaled time, so it keeps running even when Time.timeScale is 0. It then
 * fades every child Graphic linearly to transparent over duration seconds and destroys the object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DalriVan
{
    // Nakon kašnjenja postepeno gasi sve grafike u objektu, pa ga uništava.
    public class FadeOut : MonoBehaviour
    {
        public float delay = 4f;
        public float duration = 1f;
        private float _t;
        private Graphic[] _g;

        private void Start() { _g = GetComponentsInChildren<Graphic>(); }
        private void Update()
        {
            _t += Time.unscaledDeltaTime;
            if (_t < delay) return;
            float a = 1f - (_t - delay) / duration;
            foreach (var g in _g)
                if (g)
                {
                    // Mathf.Min only ever lowers alpha, so graphics that are already fainter are
                    // left as they are. With delay 4 and duration 1, at _t = 4.5 alpha is capped
                    // at 0.5.
                    var c = g.color; c.a = Mathf.Min(c.a, a); g.color = c;
                }
            if (a <= 0f) Destroy(gameObject);
        }
    }
}
