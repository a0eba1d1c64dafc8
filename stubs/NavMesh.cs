// Stands in for the Unity engine's navigation mesh, which can't be had here: one walkable
// rectangle on the x–z plane, of area 0, set by the stand-in-only SetWalkableArea.
using System;
using System.Linq;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus
    {
        PathComplete,
        PathInvalid,
    }

    public class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }

    public struct NavMeshHit
    {
        public Vector3 normal;
        public float distance;
    }

    public static class NavMesh
    {
        private static Vector3? s_Min, s_Max;

        // Stand-in only: the corners of the walkable rectangle; null for none, as before it is set.
        public static void SetWalkableArea(Vector3? min, Vector3? max)
        {
            s_Min = min;
            s_Max = max;
        }

        public static int GetAreaFromName(string areaName)
        {
            return areaName == "Walkable" ? 0 : -1;
        }

        // The walkable rectangle has no holes, so a complete path goes straight from source to target.
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            bool found = IsWalkable(sourcePosition, areaMask) && IsWalkable(targetPosition, areaMask);
            path.corners = found ? new[] { sourcePosition, targetPosition } : new Vector3[0];
            path.status = found ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid;
            return found;
        }

        // The nearest point of the rectangle's border, with a normal pointing from it into the rectangle.
        public static bool FindClosestEdge(Vector3 sourcePosition, out NavMeshHit hit, int areaMask)
        {
            hit = new NavMeshHit();
            if (!IsWalkable(sourcePosition, areaMask))
            {
                return false;
            }
            Vector3 min = s_Min.Value, max = s_Max.Value;
            float[] distances = { sourcePosition.x - min.x, max.x - sourcePosition.x, sourcePosition.z - min.z, max.z - sourcePosition.z };
            Vector3[] normals = { new Vector3(1, 0, 0), new Vector3(-1, 0, 0), new Vector3(0, 0, 1), new Vector3(0, 0, -1) };
            int nearest = Array.IndexOf(distances, distances.Min());
            hit.distance = distances[nearest];
            hit.normal = normals[nearest];
            return true;
        }

        private static bool IsWalkable(Vector3 position, int areaMask)
        {
            return (areaMask & 1) != 0 && s_Min.HasValue
                && position.x >= s_Min.Value.x && position.x <= s_Max.Value.x
                && position.z >= s_Min.Value.z && position.z <= s_Max.Value.z;
        }
    }
}
