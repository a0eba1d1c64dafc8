// Stands in for the Unity engine, which can't be had here: the few members that src/ and the
// example call, plus Host, the host's part that Unity's player does (the scene and its frames).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0.0f, 0.0f, 0.0f); } }
        public float sqrMagnitude { get { return Dot(this, this); } }
        public float magnitude { get { return MathF.Sqrt(sqrMagnitude); } }

        // A zero vector stays zero.
        public Vector3 normalized
        {
            get
            {
                float length = magnitude;
                return length > 1e-5f ? this / length : zero;
            }
        }

        public void Normalize()
        {
            this = normalized;
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            return (a - b).magnitude;
        }

        public static float Dot(Vector3 a, Vector3 b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }

        // In degrees, 0 to 180; 0 when either vector is zero.
        public static float Angle(Vector3 from, Vector3 to)
        {
            float lengths = from.magnitude * to.magnitude;
            if (lengths < 1e-10f)
            {
                return 0.0f;
            }
            return MathF.Acos(Math.Clamp(Dot(from, to) / lengths, -1.0f, 1.0f)) * 180.0f / MathF.PI;
        }

        public static Vector3 Reflect(Vector3 direction, Vector3 normal)
        {
            return direction - normal * (2.0f * Dot(normal, direction));
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
        }
    }

    public static class Mathf
    {
        public static float Pow(float f, float p)
        {
            return MathF.Pow(f, p);
        }

        public static float Clamp01(float value)
        {
            return Math.Clamp(value, 0.0f, 1.0f);
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public static Color green { get { return new Color { g = 1.0f, a = 1.0f }; } }
    }

    public static class Debug
    {
        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }

        // Draws nothing: there is no renderer here.
        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type requiredType;

        public RequireComponent(Type requiredType)
        {
            this.requiredType = requiredType;
        }
    }

    public class Object
    {
        public string name { get; set; }

        public override string ToString()
        {
            return name + " (" + GetType().Name + ")";
        }

        // True for a live object.
        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null);
        }

        // The components of type T on active objects of the scene, disabled ones included.
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Host.s_Scene.Where(g => g.activeInHierarchy).SelectMany(g => g.m_Components.OfType<T>()).ToArray();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        private bool m_Active = true;

        // A new object joins the scene.
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Host.s_Scene.Add(this);
        }

        public Transform transform { get; private set; }

        // No object has a parent here, so an object is active in the hierarchy when it is active itself.
        public bool activeInHierarchy { get { return m_Active; } }

        public void SetActive(bool value)
        {
            m_Active = value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        // Adds first each component that the type requires and the object lacks.
        private Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (!m_Components.Exists(c => required.requiredType.IsInstanceOfType(c)))
                {
                    AddComponent(required.requiredType);
                }
            }
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            component.name = name;
            m_Components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>()
        {
            return gameObject.m_Components.OfType<T>().FirstOrDefault();
        }
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Vector3 forward { get; set; } = new Vector3(0.0f, 0.0f, 1.0f);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled { get { return enabled && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Started;
    }

    // Stand-in only: the host's part of Unity's player, the scene and its frame loop.
    public static class Host
    {
        internal static readonly List<GameObject> s_Scene = new List<GameObject>();

        // Empties the scene and takes away the walkable area, so that each test starts anew.
        public static void Clear()
        {
            s_Scene.Clear();
            AI.NavMesh.SetWalkableArea(null, null);
        }

        // Plays one frame: Start once to each enabled script on an active object that has not had it
        // yet, then Update to each of them.
        public static void PlayFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            MonoBehaviour[] behaviours = Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.enabled).ToArray();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.m_Started))
            {
                behaviour.m_Started = true;
                Send(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                Send(behaviour, "Update");
            }
        }

        // The scripts declare their messages private, so each is found by reflection, on the
        // script's own type or else on the nearest base class that declares it.
        private static void Send(MonoBehaviour behaviour, string message)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, flags, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(behaviour, null);
                    return;
                }
            }
        }
    }
}
