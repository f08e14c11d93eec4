using UnityEngine;

namespace DalriVan
{
    /// <summary>Podloga za zvuk koraka (trava, beton, metal, drvo).</summary>
    public class Surface : MonoBehaviour
    {
        public string kind;
    }

    /// <summary>Neispravna sijalica: svjetlo nasumično zatitra i oslabi.</summary>
    public class Flicker : MonoBehaviour
    {
        Light _light;
        float _base;

        void Start() { _light = GetComponent<Light>(); _base = _light.intensity; }

        void Update() => _light.intensity = Random.value < 0.1f ? _base * Random.Range(0f, 0.4f) : _base;
    }
}
