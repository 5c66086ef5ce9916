// Stand-in for the Unity player's loop: lifecycle messages by reflection (Awake, Start, Update,
// OnApplicationPause), coroutines on real time, deferred destroys and level loads, and the scene
// builders the host registers in place of Unity's scene files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal float resumeAt;
		internal int resumeFrame;
		internal bool finished;
	}

	public sealed class WaitForSeconds
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public static class Time
	{
		/// <summary>
		/// Time.time here reads a running stopwatch, so it keeps advancing during a frame; Unity's
		/// Time.time holds the time at the start of the frame and is scaled by Time.timeScale.
		/// </summary>
		static readonly Stopwatch clock = Stopwatch.StartNew();
		/// <summary>Real seconds since the engine started.</summary>
		public static float time { get { return (float)clock.Elapsed.TotalSeconds; } }
	}

	public static class Engine
	{
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Object> pendingDestroys = new List<Object>();
		static readonly List<MonoBehaviour> pendingAwakes = new List<MonoBehaviour>();
		static readonly Dictionary<string, MethodInfo[]> methodCache = new Dictionary<string, MethodInfo[]>();
		static int suspended;
		internal static int frame;
		internal static int pendingLevel = -1;

		/// <summary>Every live object, active or not, in creation order.</summary>
		public static IEnumerable<GameObject> Objects { get { return objects.Where(o => !o.destroyed).ToList(); } }

		internal static void Register(GameObject go) { objects.Add(go); }

		internal static MethodInfo[] Methods(Type type, string name) {
			string key = type.FullName + ":" + name;
			MethodInfo[] found;
			if (!methodCache.TryGetValue(key, out found)) {
				var list = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(m => m.Name == name));
				methodCache[key] = found = list.ToArray();
			}
			return found;
		}

		static void Call(MonoBehaviour mb, string name, params object[] args) {
			MethodInfo m = Methods(mb.GetType(), name).FirstOrDefault(x => x.GetParameters().Length == args.Length);
			if (m == null) return;
			try {
				m.Invoke(mb, args.Length == 0 ? null : args);
			} catch (TargetInvocationException e) {
				Debug.LogError(mb.GetType().Name + "." + name + ": " + e.InnerException);
			}
		}

		internal static void ComponentAdded(Component c) {
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null) return;
			behaviours.Add(mb);
			if (suspended > 0) pendingAwakes.Add(mb);
			else if (mb.gameObject.activeInHierarchy) Awake(mb);
		}

		/// <summary>An object became active in the hierarchy: behaviours under it that never woke do now.</summary>
		internal static void Activated(GameObject go) {
			foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true)) {
				if (suspended > 0) pendingAwakes.Add(mb);
				else if (mb.gameObject.activeInHierarchy) Awake(mb);
			}
		}

		static void Awake(MonoBehaviour mb) {
			if (mb.awoken || mb.destroyed) return;
			mb.awoken = true;
			Call(mb, "Awake");
		}

		// While suspended (a scene build or a clone in progress) Awake waits, so that every field is
		// set before any script reads it.
		static void Suspend() { suspended++; }

		static void Resume() {
			if (--suspended > 0) return;
			List<MonoBehaviour> waiting = pendingAwakes.ToList();
			pendingAwakes.Clear();
			foreach (MonoBehaviour mb in waiting)
				if (mb.gameObject.activeInHierarchy) Awake(mb);
		}

		/// <summary>Clones a hierarchy with its components' field values; references inside it point at the copies.</summary>
		internal static GameObject Clone(GameObject source, Transform parent, Vector3? position) {
			Suspend();
			var map = new Dictionary<Object, Object>();
			var copies = new List<KeyValuePair<Component, Component>>();
			GameObject clone = CloneTree(source, map, copies);
			clone.name = source.name + "(Clone)";
			foreach (var pair in copies) CopyFields(pair.Key, pair.Value, map);
			if (parent != null) {
				clone.transform.SetParent(parent, false);
				clone.transform.localPosition = new Vector3(0, 0, 0);
				clone.layer = parent.gameObject.layer;
			}
			if (position.HasValue) clone.transform.position = position.Value;
			Resume();
			return clone;
		}

		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> copies) {
			var go = new GameObject(source.name);
			go.layer = source.layer;
			go.tag = source.tag;
			go.SetActive(source.activeSelf);
			map[source] = go;
			map[source.transform] = go.transform;
			copies.Add(new KeyValuePair<Component, Component>(source.transform, go.transform));
			foreach (Component c in source.components) {
				if (c is Transform || c.destroyed) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType());
				map[c] = copy;
				copies.Add(new KeyValuePair<Component, Component>(c, copy));
				go.Attach(copy);
			}
			foreach (Transform child in source.transform.children)
				CloneTree(child.gameObject, map, copies).transform.SetParent(go.transform, false);
			return go;
		}

		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map) {
			for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					// Private fields are copied as well unless marked NonSerialized, whereas
					// Unity's Instantiate copies only serialized fields; readonly fields keep what
					// the new instance's constructor gave them.
					if (f.IsNotSerialized || f.IsInitOnly) continue;
					object value = f.GetValue(from);
					Object mapped;
					if (value is Object && map.TryGetValue((Object)value, out mapped)) value = mapped;
					f.SetValue(to, value);
				}
			}
		}

		internal static IEnumerable<Component> FindAll(Type type) {
			foreach (GameObject go in objects.ToList())
				if (go.activeInHierarchy)
					foreach (Component c in go.components)
						if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
			var co = new Coroutine { owner = owner, routine = routine };
			Step(co);
			if (!co.finished) coroutines.Add(co);
			return co;
		}

		static void Step(Coroutine co) {
			bool more;
			try {
				more = co.routine.MoveNext();
			} catch (Exception e) {
				Debug.LogError("coroutine of " + co.owner.GetType().Name + ": " + e);
				more = false;
			}
			if (!more) {
				co.finished = true;
				return;
			}
			object yielded = co.routine.Current;
			co.resumeAt = 0;
			co.resumeFrame = frame + 1;
			// A WaitForSeconds counts real seconds; any other yielded value, a nested coroutine or
			// IEnumerator included, waits only one frame here, while Unity waits for a nested
			// coroutine to finish.
			if (yielded is WaitForSeconds) co.resumeAt = Time.time + ((WaitForSeconds)yielded).seconds;
		}

		internal static void Destroy(Object obj) {
			if (obj && !pendingDestroys.Contains(obj)) pendingDestroys.Add(obj);
		}

		static void DestroyNow(Object obj) {
			if (ReferenceEquals(obj, null) || obj.destroyed) return;
			GameObject go = obj as GameObject;
			if (go != null) {
				foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				foreach (Component c in go.components) c.destroyed = true;
				objects.Remove(go);
			} else {
				((Component)obj).gameObject.components.Remove((Component)obj);
			}
			obj.destroyed = true;
		}

		/// <summary>One frame: start what is new, Update, resume due coroutines, carry out destroys and a pending LoadLevel.</summary>
		public static void RunFrame() {
			frame++;
			List<MonoBehaviour> starting;
			while ((starting = behaviours.Where(b => b.awoken && !b.started && b.enabled && !b.destroyed && b.gameObject.activeInHierarchy).ToList()).Count > 0) {
				foreach (MonoBehaviour mb in starting) {
					mb.started = true;
					Call(mb, "Start");
				}
			}
			foreach (MonoBehaviour mb in behaviours.ToList())
				if (mb.started && mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "Update");
			foreach (Coroutine co in coroutines.ToList()) {
				// Only a destroyed owner ends its coroutines here; Unity also stops them when the
				// owner's object is deactivated.
				if (co.owner.destroyed) co.finished = true;
				if (co.finished) continue;
				bool due = co.resumeAt > 0 ? Time.time >= co.resumeAt : frame >= co.resumeFrame;
				if (due) Step(co);
			}
			coroutines.RemoveAll(c => c.finished);
			while (pendingDestroys.Count > 0) {
				List<Object> batch = pendingDestroys.ToList();
				pendingDestroys.Clear();
				foreach (Object o in batch) DestroyNow(o);
			}
			behaviours.RemoveAll(b => b.destroyed);
			if (pendingLevel >= 0) {
				int level = pendingLevel;
				pendingLevel = -1;
				Application.LoadLevelNow(level);
			}
		}

		public static void SendApplicationPause(bool paused) {
			foreach (MonoBehaviour mb in behaviours.ToList())
				if (!mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "OnApplicationPause", paused);
		}

		/// <summary>Destroys every object at once and forgets pending work.</summary>
		public static void Reset() {
			foreach (GameObject go in objects.ToList()) DestroyNow(go);
			behaviours.Clear();
			coroutines.Clear();
			pendingDestroys.Clear();
			pendingAwakes.Clear();
			pendingLevel = -1;
		}

		/// <summary>Builds a scene with Awake held back until the builder returns.</summary>
		internal static void Build(Action builder) {
			Suspend();
			try {
				builder();
			} finally {
				Resume();
			}
		}
	}

	public static class Application
	{
		static readonly Dictionary<int, KeyValuePair<string, Action>> levels = new Dictionary<int, KeyValuePair<string, Action>>();

		public static string loadedLevelName { get; private set; }

		/// <summary>The host's part: what builds scene number index, in place of a scene file.</summary>
		public static void RegisterLevel(int index, string name, Action build) {
			levels[index] = new KeyValuePair<string, Action>(name, build);
		}

		/// <summary>Carried out at the end of the frame, as in Unity.</summary>
		public static void LoadLevel(int index) { Engine.pendingLevel = index; }

		public static void LoadLevelNow(int index) {
			KeyValuePair<string, Action> level = levels[index];
			Engine.Reset();
			loadedLevelName = level.Key;
			Engine.Build(level.Value);
		}

		public static void ExternalEval(string script) {
			Console.WriteLine("web page would run: " + script);
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogError(object message) { Console.WriteLine("error: " + message); }
	}

	public enum CursorMode { Auto, ForceSoftware }

	public static class Cursor
	{
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) {
			// Prints the texture's name and ignores the hotspot and cursor mode, where Unity would
			// change the pointer.
			Console.WriteLine(texture == null ? "cursor: default" : "cursor: " + texture.name);
		}
	}

	public class UnityException : Exception
	{
		public UnityException(string message) : base(message) { }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public readonly Type type;
		public RequireComponent(Type type) { this.type = type; }
	}
}
