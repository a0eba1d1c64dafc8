using UnityEngine;

namespace JalriTec
{
    public static class MathUtils
    {
        /// <summary>
        /// Returns the point of the segment from a to b nearest to point, clamped to the two ends.
        /// </summary>
        public static Vector3 GetClosestPoint2Line(Vector3 a, Vector3 b, ref Vector3 point)
        {
            Vector3 segment = b - a;
            float sqrLength = segment.sqrMagnitude;
            if (sqrLength == 0.0f)
            {
                return a;
            }
            float t = Mathf.Clamp01(Vector3.Dot(point - a, segment) / sqrLength);
            return a + segment * t;
        }
    }
}
