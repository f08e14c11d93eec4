// Stand-in for the Unity engine: Camera, a perspective projection onto the 1920x1080 Screen (nothing rendered).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> _all = new List<Camera>();

        public Camera() { _all.Add(this); }

        protected internal override void OnEngineDestroy() { _all.Remove(this); base.OnEngineDestroy(); }

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in _all)
                    if (c && c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public float depth { get; set; }
        public bool allowHDR { get; set; } = true;

        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        float? _aspect;
        public float aspect { get => _aspect ?? (float)pixelWidth / pixelHeight; set => _aspect = value; }

        float TanHalf => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float t = TanHalf;
            var l = new Vector3((position.x - 0.5f) * 2f * t * aspect * position.z, (position.y - 0.5f) * 2f * t * position.z, position.z);
            return transform.position + transform.rotation * l;
        }

        /// <summary>A ray from the near plane through the viewport point.</summary>
        public Ray ViewportPointToRay(Vector3 pos)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane));
            return new Ray(near, (near - transform.position).normalized);
        }

        /// <summary>OpenGL-style perspective projection, as Unity reports it.</summary>
        public Matrix4x4 projectionMatrix => Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);

        /// <summary>World to camera space (right-handed: the camera looks down -z).</summary>
        public Matrix4x4 worldToCameraMatrix
            => Matrix4x4.Scale(new Vector3(1, 1, -1)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
    }
}
