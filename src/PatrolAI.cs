/*
 * Steers a ThirdPersonCharacter around a loop of waypoints every frame. Update runs _patrol, which
 * picks the current waypoint, advances the index once the agent is within waypointDistance and
 * wraps back to 0. _calculate_path then adds the unit direction toward the next NavMesh corner,
 * and _add_local_avoidance passes that vector to ObstacleManager.CalculateObstacleAvoidance with
 * this component as the IAvoider and averages the result over the last ten frames. The vector is
 * then normalized, scaled by moveSpeed and sent to character.Move. Because the class is itself an
 * Obstacle, other avoiders steer around it, and initialize must run before _patrol because it sets
 * character and m_path.
 */
using UnityEngine;
using UnityEngine.AI;

namespace JalriTec
{
    /* Patrols between 2 or more points. This is just a simple state machine. */
    [RequireComponent(typeof(ThirdPersonCharacter))]
    public class PatrolAI : Obstacle, IAvoider
    {
        /// <summary>
        /// These fields back the IAvoider properties that CalculateObstacleAvoidance reads;
        /// persistance multiplies the incoming move before the avoidance force is added.
        /// </summary>
        [SerializeField] public float m_AvoidanceDistance = 3.0f;
        [SerializeField] public float m_AvoidanceAngle = 90.0f;
        [SerializeField] public float m_AvoidanceStrength = 4.0f;
        /// <summary>
        /// The force scale is 1 - (sqrDist/avoidanceDistance²)^power, times strength; with these
        /// defaults, an obstacle 1.5 units away gives 1 - 0.25^0.1 ≈ 0.13, times 4 ≈ 0.52.
        /// </summary>
        [SerializeField] public float m_AvoidancePower = 0.1f;
        [SerializeField] public float m_AvoidancePersistance = 1.0f;

        public float moveSpeed = 0.5f;
        /// <summary>
        /// A waypoint counts as reached once the straight-line distance to it falls below this
        /// value.
        /// </summary>
        public float waypointDistance = 1.0f;
        public Transform[] waypoints;

        public bool includeNavMesh = true;

        protected NavMeshPath m_path;
        protected bool m_InTargetRange;
        protected Vector3 m_CurrentDest;
        protected int m_WalkArea;

        private float m_PathDistance;
        private int m_CurrentWaypointIndex = 0;
        /// <summary>
        /// avgMove is a ring buffer of the last ten avoidance results, and avgIdx is the slot
        /// written next.
        /// </summary>
        private int avgIdx;
        Vector3[] avgMove = new Vector3[10];

        private void Start()
        {
            initialize();
        }

        public void initialize()
        {
            character = GetComponent<ThirdPersonCharacter>();

            m_path = new NavMeshPath();

            // Shifts the area index into a bitmask, which both CalculatePath and FindClosestEdge
            // take.
            m_WalkArea = 1 << NavMesh.GetAreaFromName("Walkable");

            // Null entries are dropped by counting first and then copying in order, so [A, null,
            // B] becomes [A, B].
            Transform[] temp = waypoints;            // validate the new list before stablishing.
            int validatedlen = 0;
            for (int i = 0; i < temp.Length; i++)
            {
                if (temp[i])
                {
                    validatedlen = validatedlen + 1;
                }
            }
            if (validatedlen != waypoints.Length)            // if some of the transform data is null
            {
                waypoints = new Transform[validatedlen];     // validate waypoint's transform
                int ptr = 0;
                for (int i = 0; i < temp.Length; i++)
                {
                    if (temp[i])
                    {
                        waypoints[ptr++] = temp[i];
                    }
                }
            }

            // Only logs; execution continues, and with a single waypoint the index always resets
            // to 0.
            if (waypoints.Length == 0)
            {
                Debug.LogError("No waypoints exists. " + this.ToString());
            } else if (waypoints.Length == 1)
            {
                Debug.LogError("Assign more than 1 waypoint. " + this.ToString());
            }

            // With the buffer starting at zero, the first frame's average is only a tenth of its
            // move.
            for (int i = 0; i < avgMove.Length; i ++)
            {
                avgMove[i] = Vector3.zero;
            }
        }

        private void Update()
        {
            _patrol();
        }

        protected void _patrol()
        {
            if (waypoints == null)
            {
                Debug.LogError("object cannot be null." + this.ToString());
                return;
            }
            Vector3 moveDirection = Vector3.zero;

            // With no waypoints, m_CurrentDest keeps its previous value and the path is still
            // calculated.
            if (waypoints.Length != 0)
            {
                // Check if index is more than or equals to the size.
                if (m_CurrentWaypointIndex < 0 || m_CurrentWaypointIndex >= waypoints.Length)
                {
                    Debug.LogError("Index out of range: " + this.ToString());
                    return;
                }
                // Check if index has invalid object.
                if (waypoints[m_CurrentWaypointIndex] == null)
                {
                    // Steps past a waypoint destroyed after initialize, wrapping to 0 as below.
                    m_CurrentWaypointIndex = (m_CurrentWaypointIndex + 1) % waypoints.Length;
                    return;
                }
                m_CurrentDest = waypoints[m_CurrentWaypointIndex].position;

                //This AI cannot stop even it is reached around target.

                //increment when reaches the waypointDistance.

                if (Vector3.Distance(transform.position, waypoints[m_CurrentWaypointIndex].position) < waypointDistance)
                {
                    // The new destination takes effect on the next frame, when m_CurrentDest is
                    // read again.
                    m_CurrentWaypointIndex++;

                    //set back to 0 if getting outside of the limit - restart from the start
                    if (m_CurrentWaypointIndex >= waypoints.Length)
                    {
                        m_CurrentWaypointIndex = 0;
                    }
                }
            }
            // The result is ignored; on failure moveDirection stays zero and only avoidance moves
            // the agent.
            _calculate_path(ref moveDirection);


            //------------- For Obstacle Avoidance AI --------------
            _add_local_avoidance(ref moveDirection);


            //--------------------------------
            //move with the adjusted vector3 force.
            moveDirection.Normalize();
            // Normalizing first makes the speed independent of how large the summed force was.
            moveDirection *= moveSpeed;
            character.Move(moveDirection, false, false);
         }

        protected bool _calculate_path(ref Vector3 moveDirection)
        {
            Vector3 origin = transform.position;

            // Every failure path clears m_InTargetRange and leaves moveDirection untouched.
            if (!NavMesh.CalculatePath(origin, m_CurrentDest, m_WalkArea, m_path))
            {
                m_InTargetRange = false;
                return false;
            }

            if (m_path.status != NavMeshPathStatus.PathComplete)
            {
                m_InTargetRange = false;
                return false;
            }

            // corners[0] is the start position, so a usable next step needs at least two corners.
            if (m_path.corners.Length < 2)
            {
                m_InTargetRange = false;
                return false;
            }


            //store the first path in Vector3
            Vector3 seekDirection = m_path.corners[1] - origin;
            // Adds rather than assigns, keeping whatever the caller already put in moveDirection.
            moveDirection = (moveDirection + seekDirection.normalized);

            //calculate the total distance of nevigating points
            m_PathDistance = 0.0f;
            // Sums the segment lengths, so the distance is measured along the path rather than in
            // a straight line.
            for (int i = 0; i < m_path.corners.Length - 1; i++)
            {
                m_PathDistance += Vector3.Distance(m_path.corners[i], m_path.corners[i + 1]);
            }

            //set the end target after reaching the waypoint distance.
            //it wont reach it so it will start increment on Update() after.
            m_InTargetRange = m_PathDistance < waypointDistance;
            return true;
        }

        protected float _add_local_avoidance(ref Vector3 move)
        {
            // The returned magnitude is ignored; the adjusted move comes back through ref.
            ObstacleManager.CalculateObstacleAvoidance(ref move, this, includeNavMesh, m_WalkArea);
            avgMove[avgIdx] = move;
            avgIdx++;
            if (avgIdx >= avgMove.Length)
            {
                avgIdx = 0;
            }
            // Replaces the move with the mean of all ten slots, smoothing sudden changes in
            // direction.
            move = getAVG();
            return move.magnitude;
        }

        private Vector3 getAVG()
        {
            int len = avgMove.Length;
            Vector3 avg = Vector3.zero;
            for(int i = 0; i < len; i ++)
            {
                avg += avgMove[i];
            }
            // Divides by the full buffer length, including slots that have not yet been filled.
            avg = avg / len;
            return avg;
        }

        #region IAvoider
        public ThirdPersonCharacter character
        {
            get;
            private set;
        }
        /// <summary>
        /// Explicit implementation exposing the component's own transform for position and forward.
        /// </summary>
        Transform IAvoider.transform { get { return transform; } }
        public float avoidanceDistance { get { return m_AvoidanceDistance; } set { m_AvoidanceDistance = value; } }
        public float avoidanceAngle { get { return m_AvoidanceAngle; } set { m_AvoidanceAngle = value; } }
        public float avoidanceStrength { get { return m_AvoidanceStrength; } set { m_AvoidanceStrength = value; } }
        public float avoidancePower { get { return m_AvoidancePower; } set { m_AvoidancePower = value; } }
        public float persistance { get { return m_AvoidancePersistance; } set { m_AvoidancePersistance = value; } }

        /// <summary>
        /// Returning this lets the avoidance loop skip the agent's own Obstacle.
        /// </summary>
        public Obstacle ownObstacle
        {
            get { return this; }
        }
        #endregion
    }

    /// <summary>
    /// Contract read by ObstacleManager.CalculateObstacleAvoidance: range, cone angle, strength,
    /// falloff power, persistance, pose, and the obstacle to ignore.
    /// </summary>
    public interface IAvoider
    {
        float avoidanceDistance
        {
            get;
            set;
        }

        float avoidanceAngle
        {
            get;
            set;
        }

        float avoidanceStrength
        {
            get;
            set;
        }

        float avoidancePower
        {
            get;
            set;
        }

        float persistance
        {
            get;
            set;
        }

        Transform transform
        {
            get;
        }

        Obstacle ownObstacle
        {
            get;
        }
    }


}
