// A stand-in for the Unity engine, written for this game's scripts and the example: it holds only the
// members that they call, and runs their objects, frames and coroutines for real in simulated time. It
// draws nothing, plays no sound and simulates no physics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// The host's side: the live objects, a fresh scene and the frame loop.
	/// </summary>
	public static class Engine
	{
		internal static List<GameObject> objects = new List<GameObject>();
		static double time;

		public static void NewScene()
		{
			objects.Clear();
			time = Time.time = 0;
			Input.touches = new Touch[0];
			AudioSource.started.Clear();
		}

		public static void Frame(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			Time.time = (float)(time += deltaTime);
			// Only Start and Update are called in this stub, unlike Unity, which also calls Awake,
			// OnEnable and LateUpdate on its components.
			MonoBehaviour[] live = Object.FindObjectsOfType<MonoBehaviour>();
			foreach(MonoBehaviour b in live.Where(b => !b.started))
			{
				b.started = true;
				b.Call("Start");
			}
			foreach(MonoBehaviour b in live)
				b.Call("Update");
			// A coroutine that yields null matches neither filter here and is never resumed,
			// unlike Unity, which resumes it on the next frame.
			Resume(wait => wait is WaitForSeconds && ((WaitForSeconds)wait).until <= Time.time);
			Resume(wait => wait is WaitForEndOfFrame);
		}

		// Takes every due coroutine before resuming any, so one that waits again is not resumed twice.
		static void Resume(Func<object, bool> due)
		{
			var waiting = objects.SelectMany(o => o.components).OfType<MonoBehaviour>()
				.SelectMany(b => b.routines.Where(r => due(r.Current)).Select(r => new { b, r })).ToList();
			foreach(var w in waiting)
				if(w.b.routines.Contains(w.r))
					w.b.Step(w.r);
		}
	}

	public static class Time
	{
		public static float time, deltaTime;
	}

	public class WaitForSeconds
	{
		internal float until;

		public WaitForSeconds(float seconds)
		{
			until = Time.time + seconds;
		}
	}

	public class WaitForEndOfFrame
	{
	}

	public class Object
	{
		public static T Instantiate<T>(T original) where T : Object
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			// Only a GameObject can be copied in this stub, unlike Unity, which also instantiates
			// a single component.
			Object copy = Copy(original as GameObject, map);
			// A field that points into the original's tree points into the copy's.
			foreach(Component c in map.Values.OfType<Component>())
				foreach(FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if(f.GetValue(c) is Object v && map.ContainsKey(v))
						f.SetValue(c, map[v]);
			return (T)copy;
		}

		static GameObject Copy(GameObject original, Dictionary<Object, Object> map)
		{
			GameObject g = new GameObject();
			g.SetActive(original.activeSelf);
			g.transform.localPosition = original.transform.localPosition;
			g.transform.localEulerAngles = original.transform.localEulerAngles;
			g.transform.localScale = original.transform.localScale;
			map[original] = g;
			map[original.transform] = g.transform;
			foreach(Component c in original.components)
			{
				Component k = (Component)c.MemberwiseClone();
				k.gameObject = g;
				if(k is MonoBehaviour m)
				{
					m.started = false;
					m.routines = new List<IEnumerator>();
				}
				g.components.Add(k);
				map[c] = k;
			}
			foreach(GameObject child in original.children)
				Copy(child, map).transform.SetParent(g.transform, false);
			return g;
		}

		public static void Destroy(Object obj)
		{
			// Destruction here is immediate and takes only a GameObject, so a component fails the
			// cast, unlike Unity, which waits for the end of the frame and can also destroy a
			// single component.
			GameObject g = (GameObject)obj;
			foreach(GameObject child in g.children)
				Destroy(child);
			Engine.objects.Remove(g);
			foreach(MonoBehaviour b in g.components.OfType<MonoBehaviour>())
				b.StopAllCoroutines();
		}

		public static T[] FindObjectsOfType<T>()
		{
			return Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().ToArray();
		}
	}

	public class GameObject : Object
	{
		public Transform transform { get; }
		public bool activeSelf { get; private set; } = true;
		internal List<Component> components = new List<Component>();

		public GameObject()
		{
			transform = new Transform();
			transform.gameObject = this;
			Engine.objects.Add(this);
		}

		internal bool activeInHierarchy
		{
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		internal List<GameObject> children
		{
			get { return Engine.objects.Where(o => o.transform.parent == transform).ToList(); }
		}

		public void SetActive(bool value)
		{
			activeSelf = value;
		}

		public T GetComponent<T>()
		{
			return components.OfType<T>().FirstOrDefault();
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T();
			c.gameObject = this;
			components.Add(c);
			return c;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;

		public Transform transform
		{
			get { return gameObject.transform; }
		}
	}

	/// <summary>
	/// A world position is the parent's position plus localPosition; no parent's rotation or scale
	/// enters it.
	/// </summary>
	public class Transform : Component
	{
		public Vector3 localPosition, localEulerAngles, localScale;
		public Transform parent { get; private set; }

		public Vector3 position
		{
			get { return parent == null ? localPosition : parent.position + localPosition; }
			set { localPosition = parent == null ? value : value - parent.position; }
		}

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			Vector3 world = position;
			parent = newParent;
			if(worldPositionStays)
				position = world;
		}
	}

	public class MonoBehaviour : Component
	{
		internal bool started;
		internal List<IEnumerator> routines = new List<IEnumerator>();

		// Runs the coroutine at once up to its first yield.
		public void StartCoroutine(IEnumerator routine)
		{
			routines.Add(routine);
			Step(routine);
		}

		// A coroutine stopped while it runs is not resumed from its next yield.
		public void StopAllCoroutines()
		{
			routines.Clear();
		}

		internal void Step(IEnumerator routine)
		{
			if(!routine.MoveNext())
				routines.Remove(routine);
		}

		internal void Call(string name)
		{
			MethodInfo m = GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if(m != null)
				m.Invoke(this, null);
		}
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 forward { get { return new Vector3(0, 0, 1); } }

		public float magnitude
		{
			get { return (float)Math.Sqrt(x * x + y * y + z * z); }
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }

		// Equal when nearer than 1e-5.
		public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).magnitude < 1e-5f; }
		public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
		public override bool Equals(object other) { return other is Vector3 && this == (Vector3)other; }
		/// <summary>
		/// Every vector hashes to 0 in this stub, unlike Unity, which hashes the coordinates.
		/// </summary>
		public override int GetHashCode() { return 0; }

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			return a + (b - a) * Mathf.Clamp01(t);
		}

		public static float Angle(Vector3 from, Vector3 to)
		{
			float lengths = from.magnitude * to.magnitude;
			if(lengths == 0)
				return 0;
			double cos = (from.x * to.x + from.y * to.y + from.z * to.z) / lengths;
			return (float)(Math.Acos(Math.Clamp(cos, -1, 1)) * 180 / Math.PI);
		}

		public static float Distance(Vector3 a, Vector3 b)
		{
			return (a - b).magnitude;
		}

		public override string ToString()
		{
			return string.Format("({0:0.0}, {1:0.0}, {2:0.0})", x, y, z);
		}
	}

	public struct Vector2
	{
		public float x, y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }

		public static Vector2 zero { get { return new Vector2(0, 0); } }
		public static Vector2 right { get { return new Vector2(1, 0); } }

		public static float Angle(Vector2 from, Vector2 to)
		{
			return Vector3.Angle(new Vector3(from.x, from.y, 0), new Vector3(to.x, to.y, 0));
		}
	}

	public struct Color
	{
		public float r, g, b;

		public Color(float r, float g, float b)
		{
			this.r = r;
			this.g = g;
			this.b = b;
		}

		public static Color Lerp(Color a, Color b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t);
		}
	}

	public static class Mathf
	{
		public static float Clamp01(float value) { return Math.Clamp(value, 0f, 1f); }
		public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
		public static int RoundToInt(float f) { return (int)Math.Round(f); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
	}

	public static class Random
	{
		static System.Random random = new System.Random();

		// The upper bound is left out.
		public static int Range(int min, int max) { return random.Next(min, max); }
		public static float value { get { return (float)random.NextDouble(); } }
	}

	public class Camera : Component
	{
		public Color backgroundColor;

		public static Camera main
		{
			// The first active camera is taken here, with none of the MainCamera tag check that
			// Unity makes.
			get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(); }
		}
	}

	/// <summary>
	/// A blank placeholder: the game's sounds are missing.
	/// </summary>
	public class AudioClip : Object
	{
	}

	/// <summary>
	/// There is no sound device: a source keeps which clips it started and whether it still plays.
	/// </summary>
	public class AudioSource : Component
	{
		public static List<AudioClip> started = new List<AudioClip>();
		public AudioClip clip;
		public float volume = 1;
		public bool isPlaying;

		public void Play()
		{
			// isPlaying stays true until Stop in this stub, unlike Unity, where it turns false
			// once a clip ends.
			isPlaying = true;
			started.Add(clip);
		}

		public void Stop()
		{
			isPlaying = false;
		}

		public void PlayOneShot(AudioClip oneShot)
		{
			started.Add(oneShot);
		}
	}

	public class BoxCollider : Component
	{
	}

	/// <summary>
	/// Keeps the forces added; no physics is simulated.
	/// </summary>
	public class Rigidbody : Component
	{
		public Vector3 force;

		public void AddForce(Vector3 added)
		{
			force += added;
		}
	}

	/// <summary>
	/// A phone's touch screen, as the host sets it.
	/// </summary>
	public static class Input
	{
		public static Touch[] touches = new Touch[0];

		public static int touchCount { get { return touches.Length; } }

		public static Touch GetTouch(int index)
		{
			return touches[index];
		}
	}

	public struct Touch
	{
		public int fingerId;
		public TouchPhase phase;
		public Vector2 position;
	}

	public enum TouchPhase { Began, Moved, Ended, Canceled }

	public static class Screen
	{
		public static int width;
	}

	public class Collider2D : Component
	{
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius;
	}

	public struct RaycastHit2D
	{
		public Collider2D collider;
	}

	public static class Physics2D
	{
		// Hits the 2D collider of an active object that covers the point.
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
		{
			RaycastHit2D hit = new RaycastHit2D();
			// The direction is ignored and only circle colliders are tested here, unlike Unity,
			// which casts a ray along the direction.
			foreach(CircleCollider2D c in Object.FindObjectsOfType<CircleCollider2D>())
				if(new Vector3(c.transform.position.x - origin.x, c.transform.position.y - origin.y, 0).magnitude <= c.radius)
					hit.collider = c;
			return hit;
		}
	}

	/// <summary>
	/// Kept in the file that PLAYERPREFS_FILE names, by default .snake-playerprefs in the user's home.
	/// </summary>
	public static class PlayerPrefs
	{
		static string path
		{
			get { return Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".snake-playerprefs"); }
		}

		static Dictionary<string, int> Load()
		{
			Dictionary<string, int> prefs = new Dictionary<string, int>();
			if(File.Exists(path))
				foreach(string line in File.ReadAllLines(path))
					prefs[line.Split('=')[0]] = int.Parse(line.Split('=')[1]);
			return prefs;
		}

		public static bool HasKey(string key) { return Load().ContainsKey(key); }
		public static int GetInt(string key) { return Load().GetValueOrDefault(key); }

		public static void SetInt(string key, int value)
		{
			Dictionary<string, int> prefs = Load();
			prefs[key] = value;
			File.WriteAllLines(path, prefs.Select(p => p.Key + "=" + p.Value));
		}
	}
}

namespace UnityEngine.UI
{
	public class Text : Component
	{
		public string text;
	}

	public class Image : Component
	{
	}
}
