using UnityEngine;
using UnityEngine.AI;
using Xunit;

// The tests share the static scene and ObstacleManager.obstacles.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalriTec.Tests
{
    public class ObstacleManagerTests
    {
        /// <summary>
        /// The character that owns the avoidance query; the first case shows that it is itself
        /// registered as an obstacle too.
        /// </summary>
        private readonly PatrolAI m_Avoider;

        // Each case starts from a scene that holds a manager and, as the avoider, a character with
        // no waypoints at the origin.
        public ObstacleManagerTests()
        {
            Host.Clear();
            new GameObject("Manager").AddComponent<ObstacleManager>();
            m_Avoider = new GameObject("Avoider").AddComponent<PatrolAI>();
            // With no waypoints the character only logs an error on its frames, as PatrolAITests
            // shows, so playing frames does not throw.
            m_Avoider.waypoints = new Transform[0];
        }

        private static Obstacle AddObstacle(ObstacleType type, Vector3 position)
        {
            Obstacle obstacle = new GameObject(type.ToString()).AddComponent<Obstacle>();
            obstacle.obstacleType = type;
            obstacle.transform.position = position;
            return obstacle;
        }

        // Plays the frame in which ObstacleManager.Start registers the obstacles, with no time
        // passing; the avoider's own Update may turn it, so it faces +z again after.
        private void Register()
        {
            Host.PlayFrame(0.0f);
            m_Avoider.transform.forward = new Vector3(0, 0, 1);
        }

        private Vector3 Avoid(bool includeNavMesh)
        {
            Vector3 move = new Vector3(0, 0, 1);
            float length = ObstacleManager.CalculateObstacleAvoidance(ref move, m_Avoider, includeNavMesh, 1 << NavMesh.GetAreaFromName("Walkable"));
            // The returned length must match the adjusted move's magnitude to five decimals.
            Assert.Equal(move.magnitude, length, 5);
            return move;
        }

        private static void AssertClose(Vector3 expected, Vector3 actual)
        {
            Assert.Equal(expected.x, actual.x, 3);
            Assert.Equal(expected.y, actual.y, 3);
            Assert.Equal(expected.z, actual.z, 3);
        }

        [Fact]
        public void StartRegistersActiveEnabledObstaclesAndRebuildsTheList()
        {
            Obstacle active = AddObstacle(ObstacleType.Point, new Vector3(5, 0, 5));
            AddObstacle(ObstacleType.Point, new Vector3(6, 0, 6)).enabled = false;
            AddObstacle(ObstacleType.Point, new Vector3(7, 0, 7)).gameObject.SetActive(false);
            Host.PlayFrame(0.0f);
            // Only the active, enabled obstacle joins the avoider. The disabled one and the one on
            // an inactive object are left out, and the order matches the order in which the
            // objects joined the scene.
            Assert.Equal(new Obstacle[] { m_Avoider, active }, ObstacleManager.obstacles);

            active.enabled = false;
            // The first manager has already had Start, so on the next frame only this new one gets
            // it. The list then lacks the now disabled obstacle, so Start replaces the shared
            // static list rather than adding to it.
            new GameObject("Second manager").AddComponent<ObstacleManager>();
            Host.PlayFrame(0.0f);
            Assert.Equal(new Obstacle[] { m_Avoider }, ObstacleManager.obstacles);
        }

        [Fact]
        public void PointObstacleAheadPushesTheMoveBack()
        {
            AddObstacle(ObstacleType.Point, new Vector3(0, 0, 1.5f));
            Register();
            AssertClose(new Vector3(0, 0, 0.482f), Avoid(false));
        }

        [Fact]
        public void FarBehindDisabledAndOwnObstaclesAreIgnored()
        {
            AddObstacle(ObstacleType.Point, new Vector3(0, 0, 3.5f));
            AddObstacle(ObstacleType.Point, new Vector3(0, 0, -1.5f));
            Obstacle disabled = AddObstacle(ObstacleType.Point, new Vector3(0, 0, 1.5f));
            Register();
            // It is disabled only after registration, so the avoidance call itself must skip
            // disabled entries of the list.
            disabled.enabled = false;
            // The unit move comes back unchanged: the obstacle 3.5 ahead, the one behind, the
            // disabled one and the avoider itself add nothing.
            AssertClose(new Vector3(0, 0, 1), Avoid(false));
        }

        [Fact]
        public void LineObstaclePushesFromTheNearestEndOfItsSegment()
        {
            Obstacle line = AddObstacle(ObstacleType.Line, Vector3.zero);
            line.pointA = new GameObject("A").transform;
            line.pointA.position = new Vector3(1, 0, 1.5f);
            line.pointB = new GameObject("B").transform;
            line.pointB.position = new Vector3(3, 0, 1.5f);
            Register();
            // Projecting the origin onto the segment gives t = ((−1)·2 + (−1.5)·0) / 4 = −0.5,
            // clamped to 0, so the nearest point is end A at (1, 0, 1.5). The move is pushed back
            // and towards −x.
            AssertClose(new Vector3(-0.358f, 0, 0.851f), Avoid(false));
        }

        [Fact]
        public void SphereObstaclePushesFromItsSurface()
        {
            // The sphere's surface nearest the origin lies at z = 3.5 − 2 = 1.5, the same spot as
            // the point obstacle in the earlier case, and the expected move is the same.
            AddObstacle(ObstacleType.Sphere, new Vector3(0, 0, 3.5f)).radius = 2.0f;
            Register();
            AssertClose(new Vector3(0, 0, 0.482f), Avoid(false));
        }

        [Fact]
        public void WalkableEdgePushesBackOnlyWhenIncludedAndCloserThanOne()
        {
            NavMesh.SetWalkableArea(new Vector3(-5, 0, -5), new Vector3(5, 0, 5));
            m_Avoider.transform.position = new Vector3(0, 0, 4.5f);
            Register();
            AssertClose(new Vector3(0, 0, 0.732f), Avoid(true));
            AssertClose(new Vector3(0, 0, 1), Avoid(false));

            m_Avoider.transform.position = new Vector3(0, 0, 3.5f);
            // At z = 3.5 that border is 1.5 away, and the move comes back unchanged.
            AssertClose(new Vector3(0, 0, 1), Avoid(true));
        }
    }
}
