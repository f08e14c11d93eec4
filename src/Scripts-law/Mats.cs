/*
 * Caches materials in one dictionary. Get loads from the Materijali resources folder, falling back
 * to a gray URP Lit material with a warning. Solid builds untextured colour variants copied from
 * "osnova", keyed by colour and settings, so equal requests share one instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace DalriVan
{
    /// <summary>
    /// Keš materijala iz Assets/Resources/Materijali.
    /// </summary>
    public static class Mats
    {
        static readonly Dictionary<string, Material> _cache = new Dictionary<string, Material>();

        public static Material Get(string name)
        {
            // The m != null check lets a destroyed cached material be loaded again.
            if (_cache.TryGetValue(name, out var m) && m != null) return m;
            m = Resources.Load<Material>("Materijali/" + name);
            if (m == null)
            {
                m = new Material(Shader.Find("Universal Render Pipeline/Lit"));
                m.color = Color.gray;
                Debug.LogWarning("[PB] Nedostaje materijal " + name);
            }
            // The fallback is cached too, so the warning is logged once per name.
            _cache[name] = m;
            return m;
        }

        /// <summary>Materijal u tvojoj boji (tekstura skidena), dijeljen ključem.</summary>
        public static Material Solid(Color c, float smooth = .3f, float metal = 0f, bool emissive = false)
        {
            // The key includes alpha, smoothness, metal and emissive, so any difference creates a
            // separate material.
            string key = "boja_" + ColorUtility.ToHtmlStringRGBA(c) + "_" + smooth + "_" + metal + "_" + emissive;
            if (_cache.TryGetValue(key, out var m) && m != null) return m;
            // This copies the base material, so changes here don't affect "osnova" itself.
            m = new Material(Get("osnova"));
            m.SetColor("_BaseColor", c);
            m.SetFloat("_Smoothness", smooth);
            m.SetFloat("_Metallic", metal);
            m.SetTexture("_BaseMap", null); m.SetTexture("_BumpMap", null);
            // Emission is 2.5 times the colour, so the glow is brighter than the base colour.
            if (emissive) { m.EnableKeyword("_EMISSION"); m.SetColor("_EmissionColor", c * 2.5f); m.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive; }
            _cache[key] = m;
            return m;
        }
    }
}
