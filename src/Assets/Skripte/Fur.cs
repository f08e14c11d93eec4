/*
 * Builds fur materials by painting a 64×64 texture in code. Each material is cached under a key
 * made from every argument, so equal requests share one Material and texture. Each pixel takes the
 * base, second or third colour from Perlin-noise tests chosen by the pattern number, then is
 * darkened by fine per-pixel noise of up to about 12 percent. The texture goes on a copy of the
 * osnova material with a white base colour, so the painted colours show unaltered.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalriVan
{
    /// <summary>Materijali krzna s nacrtanom teksturom: 0 jednobojno, 1 prugasto (tabby),
    /// 2 pjegavo, 3 šareno u flekama (druga i treća boja). Dijele se po ključu.</summary>
    public static class Fur
    {
        static readonly Dictionary<string, Material> _cache = new Dictionary<string, Material>();

        public static Material Get(Color c, int pattern, Color second = default, float smooth = 0.15f, Color third = default)
        {
            string key = ColorUtility.ToHtmlStringRGBA(c) + pattern + ColorUtility.ToHtmlStringRGBA(second) + smooth + ColorUtility.ToHtmlStringRGBA(third);
            if (_cache.TryGetValue(key, out var m)) return m;
            const int N = 64;
            var px = new Color[N * N];
            for (int y = 0; y < N; y++)
                for (int x = 0; x < N; x++)
                {
                    float u = x / (float)N, v = y / (float)N;
                    Color col = c;
                    if (pattern == 1 && Mathf.Sin((v + Mathf.PerlinNoise(u * 4f, v * 4f) * 0.3f) * 40f) > 0.3f) col = second;
                    else if (pattern == 2 && Mathf.PerlinNoise(u * 12f + 7f, v * 12f + 7f) > 0.66f) col = second;
                    else if (pattern == 3)
                    {
                        if (Mathf.PerlinNoise(u * 5f + 3f, v * 5f + 3f) > 0.6f) col = second;
                        else if (third != default && Mathf.PerlinNoise(u * 5f + 40f, v * 5f + 40f) > 0.64f) col = third;
                    }
                    float hair = 0.88f + 0.12f * Mathf.PerlinNoise(x * 0.9f, y * 0.9f); // dlake
                    px[y * N + x] = new Color(col.r * hair, col.g * hair, col.b * hair);
                }
            var tex = new Texture2D(N, N);
            tex.SetPixels(px);
            tex.Apply();
            m = new Material(Mats.Get("osnova")) { name = "krzno" };
            m.SetColor("_BaseColor", Color.white);
            m.SetTexture("_BaseMap", tex);
            m.SetFloat("_Smoothness", smooth);
            _cache[key] = m;
            return m;
        }
    }
}
