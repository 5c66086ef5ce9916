// Stand-in for UnityEngine's object model (Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform): only the members the scripts and the host call, with Unity's rules for destroyed
// objects, cloning, hierarchy activity and messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized] string objectName = "";
		[NonSerialized] internal bool destroyed;

		public Object() { }

		public virtual string name {
			get { return objectName; }
			set { objectName = value; }
		}

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		// A destroyed object compares equal to null, as in Unity.
		public static bool operator ==(Object a, Object b) {
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name; }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			// The rotation argument is ignored here and the clone takes only the position, unlike
			// Unity, which also sets the clone's rotation.
			GameObject clone = Engine.Clone(source, null, position);
			if (original is GameObject) return clone;
			return clone.GetComponent(original.GetType());
		}

		public static void Destroy(Object obj) { Engine.Destroy(obj); }

		public static Object FindObjectOfType(Type type) { return Engine.FindAll(type).FirstOrDefault(); }

		public static Object[] FindObjectsOfType(Type type) {
			List<Component> found = Engine.FindAll(type).ToList();
			Object[] result = (Object[])Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) result[i] = found[i];
			return result;
		}
	}

	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> components = new List<Component>();
		[NonSerialized] readonly Transform ownTransform;
		[NonSerialized] bool active = true;
		public int layer;
		public string tag = "Untagged";

		public GameObject(string name) {
			this.name = name;
			ownTransform = new Transform();
			ownTransform.owner = this;
			components.Add(ownTransform);
			Engine.Register(this);
		}

		public GameObject() : this("New Game Object") { }

		public Transform transform { get { return ownTransform; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy {
			get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value) {
			if (active == value) return;
			// Turning an object off only clears the flag in this stub; Unity would also call
			// OnDisable on its enabled scripts and their children's.
			active = value;
			if (value) Engine.Activated(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type) {
			// [RequireComponent] types are added first, as Unity does.
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.type) == null) AddComponent(r.type);
			Component c = (Component)Activator.CreateInstance(type);
			Attach(c);
			return c;
		}

		internal void Attach(Component c) {
			c.owner = this;
			components.Add(c);
			Engine.ComponentAdded(c);
		}

		public Component GetComponent(Type type) {
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>() where T : class { return GetComponent(typeof(T)) as T; }

		public T[] GetComponents<T>() where T : class { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }

		public T GetComponentInChildren<T>() where T : class { return GetComponentsInChildren<T>(false).FirstOrDefault(); }

		public T[] GetComponentsInChildren<T>() where T : class { return GetComponentsInChildren<T>(false); }

		// Self first, then each child's subtree in order.
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class {
			var found = new List<T>();
			Collect(found, includeInactive);
			return found.ToArray();
		}

		void Collect<T>(List<T> found, bool includeInactive) where T : class {
			if (destroyed || !(includeInactive || activeInHierarchy)) return;
			foreach (Component c in components)
				if (!c.destroyed && c is T) found.Add(c as T);
			foreach (Transform child in transform.children.ToList())
				child.gameObject.Collect(found, includeInactive);
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }

		public void SendMessage(string methodName) { Send(methodName, null, false); }
		public void SendMessage(string methodName, object value) { Send(methodName, value, true); }

		// Calls the method, private or public, on every MonoBehaviour here: with the value if it takes
		// one, without if it takes none.
		void Send(string methodName, object value, bool hasValue) {
			bool received = false;
			// Activity is not checked here, so inactive objects get messages too, unlike Unity,
			// which sends none to deactivated objects.
			foreach (MonoBehaviour mb in components.OfType<MonoBehaviour>().ToList()) {
				if (mb.destroyed) continue;
				MethodInfo[] methods = Engine.Methods(mb.GetType(), methodName);
				MethodInfo m = methods.FirstOrDefault(x => x.GetParameters().Length == (hasValue ? 1 : 0)) ?? methods.FirstOrDefault();
				if (m == null) continue;
				received = true;
				m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { value } : null);
			}
			if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject owner;

		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner.transform; } }
		public override string name {
			get { return owner.name; }
			set { owner.name = value; }
		}
		public Renderer renderer { get { return owner.renderer; } }
		public Collider collider { get { return owner.collider; } }
		public T GetComponent<T>() where T : class { return owner.GetComponent<T>(); }
		public T GetComponentInChildren<T>() where T : class { return owner.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() where T : class { return owner.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class { return owner.GetComponentsInChildren<T>(includeInactive); }
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// A plain field in this stub: setting it calls nothing, unlike Unity's property, which
		/// calls OnEnable or OnDisable.
		/// </summary>
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken;
		[NonSerialized] internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
	}

	/// <summary>
	/// World position is the parent's plus the local one; rotation and scale are kept but not applied.
	/// </summary>
	public class Transform : Component
	{
		[NonSerialized] Transform parentTransform;
		[NonSerialized] internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1, 1, 1);
		public Vector3 eulerAngles;

		public Vector3 position {
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
		}

		public Transform parent {
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		internal void SetParent(Transform value, bool keepWorldPosition) {
			Vector3 world = position;
			bool wasActive = gameObject.activeInHierarchy;
			if (parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = value;
			if (value != null) value.children.Add(this);
			if (keepWorldPosition) position = world;
			// Only a move that makes the object active is passed on; a move under an inactive
			// parent calls nothing, where Unity would call OnDisable.
			if (!wasActive && gameObject.activeInHierarchy) Engine.Activated(gameObject);
		}

		/// <summary>
		/// The angles are only summed here, unlike Unity, which turns the object about its own
		/// local axes.
		/// </summary>
		public void Rotate(Vector3 eulers) { eulerAngles = eulerAngles + eulers; }
	}
}
