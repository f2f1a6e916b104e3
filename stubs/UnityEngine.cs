// Stand-in for the Unity engine, which cannot be had here: only the members the game calls, plus
// the host's part (EngineLoop) that runs the frame loop the engine would run. Prefabs are blank
// placeholders; Input holds whatever the host sets.
using System;
using System.Collections.Generic;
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

		public static Vector3 zero => new Vector3(0f, 0f, 0f);
		public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
		public Vector3 normalized => magnitude > 1E-05f ? this * (1f / magnitude) : zero;
		public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
	}

	public static class Mathf
	{
		public const float Deg2Rad = MathF.PI / 180f;
		public const float Infinity = float.PositiveInfinity;
		public static float Max(float a, float b) => Math.Max(a, b);
		public static float Min(float a, float b) => Math.Min(a, b);
		public static float Min(params float[] values) => values.Min();
		public static float Sin(float f) => MathF.Sin(f);
		public static float Cos(float f) => MathF.Cos(f);
	}

	public static class Time
	{
		public static float deltaTime;
	}

	public class Object
	{
		/// <summary>
		/// Gives a blank active object named like the original, unlike Unity, which copies its
		/// components and active state.
		/// </summary>
		public static GameObject Instantiate(GameObject original) => new GameObject(original.name);
		public static T[] FindObjectsOfType<T>() => EngineLoop.objects.Where(o => o.activeSelf).SelectMany(o => o.components.OfType<T>()).ToArray();
	}

	public class GameObject : Object
	{
		public string name;
		public bool activeSelf = true;
		public readonly Transform transform;
		internal readonly List<Component> components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			EngineLoop.objects.Add(this);
		}

		public void SetActive(bool value) => activeSelf = value;
		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T { gameObject = this };
			components.Add(component);
			EngineLoop.Call(component, "Awake");
			return component;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class Transform : Component
	{
		public Vector3 position;
		/// <summary>
		/// Stored as given, unlike Unity, which turns the rotation toward an assigned forward so
		/// that reading it back gives a unit vector.
		/// </summary>
		public Vector3 forward = new Vector3(0f, 0f, 1f);

		/// <summary>
		/// Uses only forward turned about the vertical and drops direction.y, unlike Unity, which
		/// applies the full rotation.
		/// </summary>
		public Vector3 TransformDirection(Vector3 direction)
		{
			Vector3 right = new Vector3(forward.z, 0f, -forward.x);
			return right * direction.x + forward * direction.z;
		}
	}

	public class MonoBehaviour : Component
	{
		internal bool started;
	}

	public class Animator : Component
	{
		private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		public void SetFloat(string name, float value) => floats[name] = value;
		public float GetFloat(string name) => floats.GetValueOrDefault(name);
		public void SetBool(string name, bool value) => bools[name] = value;
		public bool GetBool(string name) => bools.GetValueOrDefault(name);
	}

	public static class Resources
	{
		public static T Load<T>(string path) where T : Object => new GameObject(path) { activeSelf = false } as T;
	}

	/// <summary>
	/// The devices' state, set by the host: axes and buttons (1 = held) by name, and the mouse.
	/// </summary>
	public static class Input
	{
		public static Vector3 mousePosition;
		public static readonly Dictionary<string, float> values = new Dictionary<string, float>();
		/// <summary>
		/// An axis never set reads 0 here, unlike Unity, which throws for an unknown axis name.
		/// </summary>
		public static float GetAxis(string name) => values.GetValueOrDefault(name);
		public static bool GetButton(string name) => GetAxis(name) != 0f;
	}

	/// <summary>
	/// The host's part: a frame runs Start where not yet run, then Update, on active objects.
	/// </summary>
	public static class EngineLoop
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();

		public static void Frame(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			List<MonoBehaviour> behaviours = objects.Where(o => o.activeSelf).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
			foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started))
			{
				behaviour.started = true;
				Call(behaviour, "Start");
			}
			foreach (MonoBehaviour behaviour in behaviours.Where(b => b.gameObject.activeSelf))
			{
				Call(behaviour, "Update");
			}
		}

		public static void Clear() => objects.Clear();

		internal static void Call(Component component, string method)
		{
			for (Type type = component.GetType(); type != null; type = type.BaseType)
			{
				MethodInfo info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
				if (info != null)
				{
					info.Invoke(component, null);
					return;
				}
			}
		}
	}
}
