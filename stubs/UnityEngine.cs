// Stand-in for the Unity engine: the members the game, the start and the tests call, and a plain frame loop (Scene).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		internal bool dead;
		internal virtual void Kill() => dead = true;
		/// <summary>
		/// Destroy takes effect at once in this stub, whereas Unity delays it to the end of the
		/// frame. A destroyed behaviour gets OnDisable here but never OnDestroy.
		/// </summary>
		public static void Destroy(Object o)
		{
			if (o is Component c) c.gameObject.comps.Remove(c);
			o.Kill();
		}
		public static bool operator ==(Object a, Object b) => a is null || a.dead ? b is null || b.dead : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class GameObject : Object
	{
		public string tag = "Untagged";
		public Transform transform;
		internal List<Component> comps = new();
		bool active = true;
		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			Scene.all.Add(this);
		}
		public bool activeSelf => active;
		internal bool Live => active && !dead && (transform.parent is null || transform.parent.gameObject.Live);
		public Collider collider => GetComponent<Collider>();
		public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
		public T AddComponent<T>() where T : Component, new()
		{
			T c = new() { gameObject = this };
			comps.Add(c);
			if (c is MonoBehaviour b && Live && !Scene.loading) b.Wake();
			return c;
		}
		/// <summary>
		/// Deactivating sends no OnDisable here, unlike Unity, which calls it on each enabled
		/// behaviour.
		/// </summary>
		public void SetActive(bool value)
		{
			bool was = Live;
			active = value;
			if (!was && Live && !Scene.loading) foreach (var b in comps.OfType<MonoBehaviour>().ToArray()) b.Wake();
		}
		internal void Send(string message, params object[] args)
		{
			foreach (var b in comps.OfType<MonoBehaviour>().ToArray()) b.Send(message, args);
		}
		internal override void Kill()
		{
			foreach (var c in comps) c.Kill();
			base.Kill();
		}
	}

	public class MonoBehaviour : Component
	{
		internal bool awoke, started;
		public static void print(object message) => Console.WriteLine(message);
		public void InvokeRepeating(string methodName, float time, float repeatRate) =>
			Scene.invokes.Add(new Scene.Call { b = this, method = methodName, at = Time.time + time, rate = repeatRate });
		public void CancelInvoke() => Scene.invokes.RemoveAll(c => c.b == this);
		public void StartCoroutine(IEnumerator routine)
		{
			var c = new Scene.Call { b = this, routine = routine };
			if (c.Step()) Scene.routines.Add(c);
		}
		internal void Wake()
		{
			if (!awoke) { awoke = true; Send("Awake"); }
			Send("OnEnable");
		}
		internal void Send(string message, params object[] args)
		{
			if (!dead) GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, args);
		}
		internal override void Kill()
		{
			if (awoke && gameObject.Live) Send("OnDisable");
			base.Kill();
		}
	}

	public class Transform : Component
	{
		public Vector3 localPosition, localScale = new(1, 1, 1);
		Transform up;
		List<Transform> children = new();
		/// <summary>
		/// Setting parent to null throws here, whereas Unity detaches the transform. The old parent
		/// also keeps the transform among its children, where Unity removes it.
		/// </summary>
		public Transform parent
		{
			get => up;
			set { up = value; value.children.Add(this); }
		}
		/// <summary>
		/// A world position here is only the parent's position plus the local one, without the
		/// rotation and scale that Unity applies.
		/// </summary>
		public Vector3 position
		{
			get => up is null ? localPosition : up.position + localPosition;
			set => localPosition = up is null ? value : value - up.position;
		}
		public Transform GetChild(int index) => children[index];
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => a + b * -1;
		public static Vector3 operator *(Vector3 a, float k) => new(a.x * k, a.y * k, a.z * k);
		public static float Distance(Vector3 a, Vector3 b)
		{
			Vector3 d = a - b;
			return MathF.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
		}
		internal bool Within(Vector3 r) => Math.Abs(x) < r.x && Math.Abs(y) < r.y && Math.Abs(z) < r.z;
	}

	public struct Bounds { public Vector3 size; }

	/// <summary>
	/// Bodies here feel no gravity and move once per rendered frame, whereas Unity's default
	/// Rigidbody uses gravity and steps in the fixed physics update.
	/// </summary>
	public class Rigidbody : Component
	{
		public float mass = 1;
		public Vector3 velocity;
		Vector3 force;
		public void AddForce(Vector3 f) => force += f;
		internal void Step()
		{
			velocity += force * (Time.deltaTime / mass);
			force = default;
			transform.position += velocity * Time.deltaTime;
		}
	}

	public class Collider : Component
	{
		public bool isTrigger;
		public Vector3 size = new(1, 1, 1);
		internal Vector3 Half => new Vector3(size.x * transform.localScale.x, size.y * transform.localScale.y, size.z * transform.localScale.z) * 0.5f;
	}

	public class Collision { }
	/// <summary>
	/// The aspect stays 1.5 here; Unity computes it from the screen or render target.
	/// </summary>
	public class Camera : Component { public float orthographicSize = 5, aspect = 1.5f; }
	public class Renderer : Component { public Vector3 size; internal bool seen; }
	public class AudioClip : Object { }
	public class AudioSource : Component { public void PlayOneShot(AudioClip clip) => Console.WriteLine("sound: " + clip.name); }
	public class WaitForSeconds { internal float seconds; public WaitForSeconds(float seconds) => this.seconds = seconds; }

	public static class Time { public static float timeScale = 1, deltaTime, time; }

	public static class Random
	{
		static System.Random random = new();
		public static int Range(int min, int max) => random.Next(min, max);
	}

	public enum KeyCode { Space, P, R }
	public enum TouchPhase { Began }
	public struct Touch { public TouchPhase phase; }

	public static class Input
	{
		internal static KeyCode[] keys = { };
		public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
		public static bool GetMouseButtonDown(int button) => button == 0 && GetKeyDown(KeyCode.Space);
		public static Touch[] touches => new Touch[touchCount];
		public static int touchCount => GetMouseButtonDown(0) ? 1 : 0;
	}

	public enum RuntimePlatform { LinuxPlayer, Android, IPhonePlayer }

	public static class Application
	{
		public static int targetFrameRate = 60;
		public static RuntimePlatform platform;
		public static string loadedLevelName;
		public static void LoadLevel(string name) => Scene.next = name;
	}

	public static class PlayerPrefs
	{
		const string file = "PlayerPrefs.txt";
		static Dictionary<string, int> prefs;
		static Dictionary<string, int> Prefs => prefs ??= File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1])) : new();
		public static int GetInt(string key) => Prefs.GetValueOrDefault(key);
		public static void SetInt(string key, int value) => Prefs[key] = value;
		public static void Save() => File.WriteAllLines(file, Prefs.Select(p => p.Key + "=" + p.Value));
	}

	public static class Social
	{
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => Report("progress " + progress + " on " + achievementID, callback);
		public static void ReportScore(long score, string board, Action<bool> callback) => Report("score " + score + " to " + board, callback);
		static void Report(string what, Action<bool> callback)
		{
			Console.WriteLine("Social: report " + what);
			callback(false);
		}
	}

	/// <summary>
	/// Does the engine's part for the start and the tests: loads a scene from its build method and
	/// runs one frame at a time with the given keys.
	/// </summary>
	public static class Scene
	{
		internal static List<GameObject> all = new();
		internal static List<Call> invokes = new(), routines = new();
		internal static bool loading;
		internal static string next;
		static Action build;
		static HashSet<(Collider, Collider)> touching = new();

		internal class Call
		{
			internal MonoBehaviour b;
			internal string method;
			internal IEnumerator routine;
			internal float at, rate;
			internal bool Step()
			{
				if (!routine.MoveNext()) return false;
				at = Time.time + ((routine.Current as WaitForSeconds)?.seconds ?? 0);
				return true;
			}
		}

		public static void Load(string name, Action buildScene)
		{
			foreach (var o in all) o.Kill();
			all.Clear();
			invokes.Clear();
			routines.Clear();
			touching.Clear();
			build = buildScene;
			Application.loadedLevelName = name;
			loading = true;
			buildScene();
			loading = false;
			foreach (var b in Live<MonoBehaviour>()) b.Wake();
		}

		static T[] Live<T>() => all.Where(o => o.Live).SelectMany(o => o.comps.OfType<T>()).ToArray();

		public static void Frame(params KeyCode[] keys)
		{
			Input.keys = keys;
			// deltaTime here is a fixed share of a frame at the target rate; Unity measures the
			// real time since the last frame.
			Time.deltaTime = Time.timeScale / Application.targetFrameRate;
			Time.time += Time.deltaTime;
			foreach (var b in Live<MonoBehaviour>().Where(b => !b.started))
			{
				b.started = true;
				b.Send("Start");
			}
			foreach (var r in Live<Rigidbody>()) r.Step();
			Contacts();
			foreach (var b in Live<MonoBehaviour>().Where(b => b.started)) b.Send("Update");
			foreach (var c in invokes.ToArray().Where(c => Time.time >= c.at))
			{
				c.at += c.rate;
				c.b.Send(c.method);
			}
			foreach (var c in routines.ToArray().Where(c => Time.time >= c.at && c.b.gameObject.Live))
				if (!c.Step()) routines.Remove(c);
			Visibility();
			if (next is string level)
			{
				next = null;
				Load(level, build);
			}
		}

		static void Contacts()
		{
			var colliders = Live<Collider>();
			touching.RemoveWhere(t => !colliders.Contains(t.Item1) || !colliders.Contains(t.Item2));
			foreach (var a in colliders.Where(c => c.GetComponent<Rigidbody>() != null))
				foreach (var b in colliders)
				{
					if (a == b || !(a.transform.position - b.transform.position).Within(a.Half + b.Half))
						touching.Remove((a, b));
					else if (touching.Add((a, b)))
					{
						Enter(a, b);
						Enter(b, a);
					}
				}
		}

		static void Enter(Collider a, Collider b)
		{
			if (a.isTrigger || b.isTrigger) a.gameObject.Send("OnTriggerEnter", b);
			else a.gameObject.Send("OnCollisionEnter", new Collision());
		}

		static void Visibility()
		{
			var cam = Live<Camera>().FirstOrDefault();
			if (cam == null) return;
			foreach (var r in Live<Renderer>())
			{
				Vector3 reach = new(r.size.x / 2 + cam.orthographicSize * cam.aspect, r.size.y / 2 + cam.orthographicSize, float.PositiveInfinity);
				bool seen = (r.transform.position - cam.transform.position).Within(reach);
				if (r.seen && !seen) r.gameObject.Send("OnBecameInvisible");
				r.seen = seen;
			}
		}
	}
}
