using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

/*
 * To avoid an obstacle, 
 * calculate the distance between the avoider and the obstacle from the point of the avoider. 
 * For a sphere obstacle, the vector to the obstacle's center gives the normal and 
 * the closest point on the sphere towards the avoider gives the distance.
 * With the closest vector, check whether the obstacle is within the avoider's avoidance distance and angle. 
 * If so, add a force reflected at the obstacle's normal to avoid the Obstacle.
 * All obstacles are summed, so the avoider avoids multiple obstacles in a single action.
 */

namespace JalriTec
{
    public enum ObstacleType
    {
        Point,
        Line,
        Sphere,
    }
    public class Obstacle : MonoBehaviour
    {
        [HideInInspector]
        public ObstacleType obstacleType;
        [HideInInspector]
        public Transform pointA, pointB;

        [SerializeField] public float repulsion = 1.0f;
        [HideInInspector]
        public float radius = 1.0f;
    }


    public class ObstacleManager : MonoBehaviour
    {
        public static List<Obstacle> obstacles = new List<Obstacle>();

        void Start()
        {
            // The static list is rebuilt on each Start, so obstacles enabled or spawned later are
            // not seen until the next rebuild.
            obstacles = new List<Obstacle>();
            Obstacle[] arr = FindObjectsOfType<Obstacle>();
            foreach (Obstacle o in arr)
            {
                if(o.isActiveAndEnabled && o.gameObject.activeInHierarchy)
                {
                    obstacles.Add(o);
                }
            }
        }

        /// <summary>
        /// Adds the summed avoidance to move in place and returns the resulting length; obstacles
        /// behind the avoider beyond avoidanceAngle are ignored.
        /// </summary>
        public static float CalculateObstacleAvoidance(ref Vector3 move, IAvoider avoider, bool includeNavMesh, int walkArea)
        {
            //Avoider’s position
            Vector3 origin = avoider.transform.position;
            // Squared once so each obstacle is compared by sqrMagnitude without a square root per
            // obstacle.
            float avoidanceDistanceSquare = Mathf.Pow(avoider.avoidanceDistance, 2.0f);
            //Avoider’s vector
            Vector3 direction = avoider.transform.forward;
            float avoidancePower = avoider.avoidancePower;

            Vector3 force = Vector3.zero;
            //Avoider’s angle
            float avoidanceAngle = avoider.avoidanceAngle;
            float avoidanceStrength = avoider.avoidanceStrength;

            for (int i = 0; i < obstacles.Count; i++)
            {
                Obstacle o = obstacles[i];
                // Skips destroyed entries and the avoider's own Obstacle component, since every
                // patrolling character is registered as an obstacle too.
                if (o && !(avoider.ownObstacle == o) && o.enabled && o.gameObject.activeInHierarchy) // enabled
                {
                    //for finding closest normal
                    Vector3 toObstacleVec;
                    Vector3 normal;
                    float sqrLen;
                    switch (o.obstacleType)
                    {
                        case ObstacleType.Point:
                            toObstacleVec = o.transform.position - origin;
                            normal = toObstacleVec.normalized;
                            sqrLen = toObstacleVec.sqrMagnitude;
                            break;
                        case ObstacleType.Line:
                            toObstacleVec = MathUtils.GetClosestPoint2Line(o.pointA.position, o.pointB.position, ref origin) - origin;
                            normal = toObstacleVec.normalized;
                            sqrLen = toObstacleVec.sqrMagnitude;
                            break;
                        case ObstacleType.Sphere:
                            Vector3 centerBaseVector = o.transform.position - origin;
                            normal = centerBaseVector.normalized;
                            // The contact point is on the surface, a radius from the center
                            // toward the avoider.
                            Vector3 closestVectorPoint = o.transform.position - normal * o.radius;
                            toObstacleVec = closestVectorPoint - origin;
                            sqrLen = toObstacleVec.sqrMagnitude;
                            break;
                        default:
                            toObstacleVec = o.transform.position - origin;
                            normal = toObstacleVec.normalized;
                            sqrLen = toObstacleVec.sqrMagnitude;
                            break;
                    }

                    if (sqrLen < avoidanceDistanceSquare && Vector3.Angle(direction, normal) < avoidanceAngle)
                    {
                        Debug.DrawLine(origin, origin + toObstacleVec, Color.green);
                        //Direction being reflected at the normal of the surface and find the vector after bouncing off.
                        //from the vector direction, reflect the normal of the object
                        Vector3 reflectVec = Vector3.Reflect(direction, normal);
                        // Clamped ratio of squared distances: at distance 1.5 with
                        // avoidanceDistance 3 this is 2.25 / 9 = 0.25.
                        float forceAmount = Mathf.Clamp01(sqrLen / avoidanceDistanceSquare);
                        // With power 0.1, 0.25 becomes 1 - 0.25^0.1 ≈ 0.13, so the push stays
                        // small until the obstacle is very close and rises toward 1 at contact.
                        forceAmount = 1.0f - Mathf.Pow(forceAmount, avoidancePower);
                        forceAmount *= avoidanceStrength;
                        float finalForce = forceAmount * o.repulsion;
                        force += (reflectVec * finalForce);
                    }
                }
            }

            NavMeshHit hit;
            if (includeNavMesh && NavMesh.FindClosestEdge(origin, out hit, walkArea))
            {
                // hit.distance is compared against a fixed 1-unit range instead of
                // avoidanceDistance.
                float edgeDistance = hit.distance;
                Vector3 normal = -hit.normal;        //inverse == toObstacleVec
                if (edgeDistance < 1.0f && Vector3.Angle(direction, normal) < avoidanceAngle)
                {
                    float forceAmount = Mathf.Clamp01(edgeDistance / 1.0f);
                    forceAmount = 1.0f - Mathf.Pow(forceAmount, avoidancePower);
                    forceAmount *= avoidanceStrength;
                    // Subtracting along the inverted edge normal pushes the avoider back toward
                    // the inside of the walkable area.
                    force -= (normal * forceAmount);
                }
            }

            // A persistance of 1 keeps the full incoming move; values below 1 let the avoidance
            // force outweigh the seek direction.
            move = move * avoider.persistance + force;

            return move.magnitude;
        }
    }


}
