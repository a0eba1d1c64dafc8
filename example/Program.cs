// The start: does the host's part and no more. It lays the walkable area, builds a scene of two
// patrolling characters and three obstacles, plays frames and prints where the characters are.
using System;
using JalriTec;
using UnityEngine;
using UnityEngine.AI;

NavMesh.SetWalkableArea(new Vector3(-10, 0, -10), new Vector3(10, 0, 10));
new GameObject("ObstacleManager").AddComponent<ObstacleManager>();

// The corners of a square, walked in this order.
Transform[] corners = new Transform[4];
Vector3[] cornerPositions = { new Vector3(-4, 0, -4), new Vector3(4, 0, -4), new Vector3(4, 0, 4), new Vector3(-4, 0, 4) };
for (int i = 0; i < corners.Length; i++)
{
    corners[i] = new GameObject("Waypoint " + i).transform;
    corners[i].position = cornerPositions[i];
}

PatrolAI first = AddPatrol("Patrol 1", corners[0], corners[1], corners[2], corners[3]);
PatrolAI second = AddPatrol("Patrol 2", corners[2], corners[3], corners[0], corners[1]);

Obstacle point = new GameObject("Point").AddComponent<Obstacle>();
point.transform.position = new Vector3(0, 0, -4.3f);

Obstacle line = new GameObject("Line").AddComponent<Obstacle>();
line.obstacleType = ObstacleType.Line;
line.pointA = new GameObject("Line end A").transform;
line.pointA.position = new Vector3(4.4f, 0, -1);
line.pointB = new GameObject("Line end B").transform;
line.pointB.position = new Vector3(4.4f, 0, 1);

Obstacle sphere = new GameObject("Sphere").AddComponent<Obstacle>();
sphere.obstacleType = ObstacleType.Sphere;
sphere.radius = 2.0f;
sphere.transform.position = new Vector3(0, 0, 5.0f);

for (int frame = 1; frame <= 2400; frame++)
{
    Host.PlayFrame(0.05f);
    if (frame % 200 == 0)
    {
        Console.WriteLine("frame " + frame + ": " + first.name + " at " + first.transform.position + ", " + second.name + " at " + second.transform.position);
    }
}

static PatrolAI AddPatrol(string name, params Transform[] waypoints)
{
    PatrolAI patrol = new GameObject(name).AddComponent<PatrolAI>();
    patrol.transform.position = waypoints[0].position;
    patrol.waypoints = waypoints;
    return patrol;
}
