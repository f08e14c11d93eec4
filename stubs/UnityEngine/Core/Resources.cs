// Stand-in for the Unity engine: Resources (no art is in the repo: Load finds nothing).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<(Type, string), Object> s_builtin = new Dictionary<(Type, string), Object>();

        /// <summary>Unity's built-in assets (e.g. the LegacyRuntime.ttf font): an object of the type with that name, made once.</summary>
        public static T GetBuiltinResource<T>(string path) where T : Object => (T)GetBuiltinResource(typeof(T), path);
        public static Object GetBuiltinResource(Type type, string path)
        {
            lock (s_builtin)
            {
                if (s_builtin.TryGetValue((type, path), out var o) && o) return o;
                o = (Object)Activator.CreateInstance(type, true);
                o.name = System.IO.Path.GetFileNameWithoutExtension(path);
                s_builtin[(type, path)] = o;
                return o;
            }
        }

        public static T Load<T>(string path) where T : Object => null;
    }
}
