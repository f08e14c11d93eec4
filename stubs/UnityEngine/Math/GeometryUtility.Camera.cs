// Stand-in for the Unity engine: GeometryUtility's frustum planes of a Camera (its projection and world-to-camera matrices).
using System;

namespace UnityEngine
{
    public static partial class GeometryUtility
    {
        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes)
            => CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix, planes);
    }
}
