/*
 * Fires a self-moving projectile. Spawn builds an object with a colliderless sphere, a world-space
 * particle trail and a point light, then attaches Fireball. Each frame, Update sweeps a sphere
 * along the path. On the first hit outside the owner it damages and burns any Enemy, calls
 * Powers.Explode and destroys itself. FadeLight ramps a light's intensity down to zero.
 */
using UnityEngine;

namespace DalriVan
{
    public class Fireball : MonoBehaviour
    {
        private Vector3 _dir;
        private float _damage;
        private GameObject _owner;
        private float _life = 3f;

        public static void Spawn(Vector3 pos, Vector3 dir, float damage, GameObject owner)
        {
            var go = new GameObject("VatrenaKugla");
            go.transform.position = pos;
            var f = go.AddComponent<Fireball>();
            f._dir = dir.normalized;
            f._damage = damage;
            f._owner = owner;
            var ball = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            Object.DestroyImmediate(ball.GetComponent<Collider>());
            ball.transform.SetParent(go.transform, false);
            ball.transform.localScale = Vector3.one * 0.32f;
            ball.GetComponent<MeshRenderer>().sharedMaterial = Mats.Solid(new Color(1f, 0.55f, 0.15f), 0.2f);

            // light fiery particle trail
            var ps = go.AddComponent<ParticleSystem>();
            // A freshly added ParticleSystem can start on its own, so it is stopped and cleared
            // first, and the settings below are in place before Play.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.startLifetime = 0.35f;
            main.startSpeed = 0.3f;
            main.startSize = new ParticleSystem.MinMaxCurve(0.25f, 0.5f);
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startColor = new Color(1f, 0.45f, 0.1f);
            var emission = ps.emission;
            emission.rateOverTime = 90f;
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 0.12f;
            go.GetComponent<ParticleSystemRenderer>().sharedMaterial = Resources.Load<Material>("Materijali/vatra_cestice");
            ps.Play();

            var l = go.AddComponent<Light>();
            l.type = LightType.Point;
            l.color = new Color(1f, 0.5f, 0.15f);
            l.range = 7f;
            l.intensity = 9f;
        }

        private void Update()
        {
            // The ball moves 22 units per second. At 60 fps one frame covers about 0.37 units, and
            // the 3-second life caps flight near 66 units.
            float step = 22f * Time.deltaTime;
            _life -= Time.deltaTime;
            // The cast looks exactly one frame's step ahead with radius 0.2 and ignores triggers.
            // A hit on the owner or its children fails the condition, so the ball keeps flying
            // through them.
            if (Physics.SphereCast(transform.position, 0.2f, _dir, out RaycastHit hit, step, ~0, QueryTriggerInteraction.Ignore)
                && !(_owner && hit.collider.transform.IsChildOf(_owner.transform)))
            {
                transform.position = hit.point;
                var enemy = hit.collider.GetComponentInParent<Enemy>();
                if (enemy) { enemy.TakeDamage(_damage, transform.position - _dir); enemy.Burn(4f); }
                // The third argument is 0 when an enemy took the direct hit and 10 otherwise.
                Powers.Explode(transform.position, 1.6f, enemy ? 0f : 10f, false);
                Object.Destroy(gameObject);
                return;
            }
            transform.position += _dir * step;
            if (_life <= 0f) Object.Destroy(gameObject);
        }
    }

    /// <summary>Fades out an explosion's light quickly.</summary>
    public class FadeLight : MonoBehaviour
    {
        public float duration = 0.5f;
        private Light _l;
        private float _start;
        private float _t;
        private void Start() { _l = GetComponent<Light>(); _start = _l.intensity; }
        private void Update()
        {
            _t += Time.deltaTime;
            // Lerp clamps its fraction, so intensity settles at 0 once _t passes duration, while
            // the component itself stays in place.
            if (_l) _l.intensity = Mathf.Lerp(_start, 0f, _t / duration);
        }
    }
}
