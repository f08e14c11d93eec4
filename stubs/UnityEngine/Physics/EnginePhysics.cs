// Stand-in for the Unity engine: what Engine.Reset clears of physics and navigation.
namespace UnityEngine
{
    public static partial class Engine
    {
        static partial void ResetPhysics()
        {
            PhysicsWorld.Reset();
            AI.NavMesh.RemoveAllNavMeshData();
            Physics.gravity = new Vector3(0f, -9.81f, 0f);
            Physics.queriesHitTriggers = true;
            Physics.queriesHitBackfaces = false;
        }
    }
}
