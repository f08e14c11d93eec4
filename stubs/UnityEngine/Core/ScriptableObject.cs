// Stand-in for the Unity engine: ScriptableObject (CreateInstance).
using System;

namespace UnityEngine
{
    public partial class ScriptableObject : Object
    {
        public ScriptableObject() { }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            // Unlike Unity, no Awake or OnEnable is sent here.
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            return so;
        }
    }
}
