/*
 * Checks PatrolAI by playing frames in a fresh scene that holds a 20 by 20 walkable square and a
 * manager. Each case watches where the character goes or what it writes to the error stream.
 * Follow counts the waypoints reached in a given order, so a route that repeats its first waypoint
 * shows the loop wraps around. Other cases cover null waypoints, whether dropped at Start or lost
 * after it, and too few waypoints.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace JalriTec.Tests
{
    public class PatrolAITests
    {
        /// <summary>
        /// Collects what Debug.LogError writes, since it writes to Console.Error.
        /// </summary>
        private readonly StringWriter m_Errors = new StringWriter();

        // Each case starts from a scene that holds a walkable area and a manager.
        public PatrolAITests()
        {
            Host.Clear();
            // Console.SetError swaps the process-wide error stream for each case, which works only
            // because the tests do not run in parallel.
            Console.SetError(m_Errors);
            NavMesh.SetWalkableArea(new Vector3(-10, 0, -10), new Vector3(10, 0, 10));
            new GameObject("Manager").AddComponent<ObstacleManager>();
        }

        private static Transform Waypoint(float x, float z)
        {
            Transform waypoint = new GameObject("Waypoint").transform;
            waypoint.position = new Vector3(x, 0, z);
            return waypoint;
        }

        // A character at the origin.
        private static PatrolAI AddPatrol(params Transform[] waypoints)
        {
            PatrolAI patrol = new GameObject("Patrol").AddComponent<PatrolAI>();
            patrol.waypoints = waypoints;
            return patrol;
        }

        // Plays frames until the character has come within reach of each point of route in turn,
        // and returns how many it reached.
        private static int Follow(PatrolAI patrol, params Transform[] route)
        {
            int reached = 0;
            // At 0.05 s a frame, 3000 frames cap a case at 150 s of play. At most one route point
            // is counted per frame, and only in order.
            for (int frame = 0; frame < 3000 && reached < route.Length; frame++)
            {
                Host.PlayFrame(0.05f);
                // The character's own waypointDistance is the reach radius.
                if (Vector3.Distance(patrol.transform.position, route[reached].position) < patrol.waypointDistance)
                {
                    reached++;
                }
            }
            return reached;
        }

        [Fact]
        public void PatrolWalksItsWaypointsInALoop()
        {
            Transform[] waypoints = { Waypoint(3, 0), Waypoint(3, 3), Waypoint(0, 3) };
            PatrolAI patrol = AddPatrol(waypoints);
            // Ending the route at the first waypoint again checks that the character turns back to
            // it after the last.
            Assert.Equal(4, Follow(patrol, waypoints[0], waypoints[1], waypoints[2], waypoints[0]));
        }

        [Fact]
        public void InitializeDropsNullWaypoints()
        {
            Transform first = Waypoint(3, 0), second = Waypoint(3, 3);
            PatrolAI patrol = AddPatrol(first, null, second);
            // One frame runs Start, where the null is dropped without logging anything.
            Host.PlayFrame(0.05f);
            Assert.Equal(new[] { first, second }, patrol.waypoints);
            Assert.Empty(m_Errors.ToString());
        }

        [Fact]
        public void LastWaypointLostAfterStartIsSteppedOverBackToTheFirst()
        {
            Transform[] waypoints = { Waypoint(3, 0), Waypoint(3, 3), Waypoint(0, 3) };
            PatrolAI patrol = AddPatrol(waypoints);
            Host.PlayFrame(0.05f);
            // The waypoint is nulled after Start, so the array keeps three entries. The expected
            // route goes from the second waypoint straight back to the first.
            patrol.waypoints[2] = null;
            Assert.Equal(3, Follow(patrol, waypoints[0], waypoints[1], waypoints[0]));
        }

        [Theory]
        [InlineData(0, "No waypoints exists.")]
        [InlineData(1, "Assign more than 1 waypoint.")]
        public void TooFewWaypointsLogAnErrorAndDoNotThrow(int count, string error)
        {
            // Zero gives an empty array; one gives a single waypoint.
            PatrolAI patrol = AddPatrol(count == 0 ? new Transform[0] : new[] { Waypoint(3, 0) });
            for (int frame = 0; frame < 10; frame++)
            {
                Host.PlayFrame(0.05f);
            }
            // Object.ToString prints the character as its name followed by its type in
            // parentheses, and the logged message must hold that after the error text.
            Assert.Contains(error + " Patrol (PatrolAI)", m_Errors.ToString());
        }
    }
}
