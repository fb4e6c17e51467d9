// Stand-in for Unity's object model: UnityEngine.Object (destroyed objects compare equal to null, Destroy,
// Instantiate, FindObjectOfType), Component, Behaviour, MonoBehaviour (coroutines) and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		string objectName = "";
		public virtual string name { get => objectName; set => objectName = value; }
		public override string ToString() => name + " (" + GetType().FullName + ")";
		/// <summary>
		/// Reference identity, so a destroyed object does not Equals null here, unlike Unity, whose
		/// Equals treats destroyed objects like null just as its == does.
		/// </summary>
		public override bool Equals(object o) => ReferenceEquals(this, o);
		public override int GetHashCode() => base.GetHashCode();

		static bool Dead(Object o) => (object)o == null || o.destroyed;
		public static implicit operator bool(Object o) => !Dead(o);
		public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);

		// Takes effect at the end of the frame in which t seconds of game time have passed.
		public static void Destroy(Object obj, float t = 0f) { if (obj) Engine.doomed.Add((obj, Time.time + t)); }
		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (go) go.transform.root.gameObject.keep = true;
		}
		public static Object[] FindObjectsOfType(Type type) => Engine.objects.Where(g => g.activeInHierarchy)
			.SelectMany(g => g.comps.Cast<Object>().Prepend(g)).Where(type.IsInstanceOfType).ToArray();
		public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();

		// A GameObject (or a component's GameObject) is copied with its children and components; references
		// that point inside the copied hierarchy are pointed at the copies, as Unity does for prefabs.
		public static Object Instantiate(Object original)
		{
			var src = original as GameObject ?? (original as Component)?.gameObject;
			if ((object)src == null)
			{
				var copy = (Object)original.MemberwiseClone();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			var root = src.CloneTree(null, map);
			root.name = src.name + "(Clone)";
			foreach (var c in map.Values.OfType<Component>().ToArray()) if (!(c is Transform)) c.Remap(map);
			if (!Engine.building && root.activeSelf) root.Activate();
			return map[original];
		}
		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

		internal Object Copy() => (Object)MemberwiseClone();
	}

	public class Component : Object
	{
		internal GameObject go;
		internal bool on = true, awoken, live, started;
		public GameObject gameObject => go;
		public Transform transform => go.transform;
		public override string name { get => go.name; set => go.name = value; }
		public T GetComponent<T>() => go.GetComponent<T>();
		public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessage(methodName, value, options);
		public AudioSource audio => GetComponent<AudioSource>();
		public Collider collider => GetComponent<Collider>();

		// Awake once, when the object is first active; OnEnable whenever it becomes active and enabled.
		internal void Activate()
		{
			if (destroyed || !go.activeInHierarchy) return;
			if (!awoken) { awoken = true; Send("Awake"); }
			if (on && !live && !destroyed && go.activeInHierarchy) { live = true; Send("OnEnable"); }
		}
		internal void Disable() { if (live) { live = false; Send("OnDisable"); } }
		internal void Send(string message)
		{
			var m = Engine.Method(GetType(), message, 0);
			if (m != null) Engine.Invoke(this, m, null);
		}

		internal Component CloneTo(GameObject g)
		{
			var c = (Component)Copy();
			c.go = g;
			c.awoken = c.live = c.started = false;
			return c;
		}
		internal void Remap(Dictionary<Object, Object> map)
		{
			for (var t = GetType(); t != typeof(Component); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					f.SetValue(this, Remap(f.GetValue(this), map));
		}
		// Arrays and lists are copied (Unity serializes them), their elements remapped.
		static object Remap(object v, Dictionary<Object, Object> map)
		{
			if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
			if (v is Array a && a.Rank == 1)
			{
				a = (Array)a.Clone();
				if (!a.GetType().GetElementType().IsValueType) for (int i = 0; i < a.Length; i++) a.SetValue(Remap(a.GetValue(i), map), i);
				return a;
			}
			if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				var n = (IList)Activator.CreateInstance(v.GetType());
				foreach (var e in l) n.Add(Remap(e, map));
				return n;
			}
			return v;
		}
	}

	public class Behaviour : Component
	{
		public bool enabled
		{
			get => on;
			set
			{
				if (on == value) return;
				on = value;
				if (!awoken || !go.activeInHierarchy) return;
				if (value) Activate(); else Disable();
			}
		}
		public bool isActiveAndEnabled => on && go.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartRoutine(this, routine);
		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			var m = Engine.Method(GetType(), methodName, 0) ?? Engine.Method(GetType(), methodName, 1);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			return Engine.StartRoutine(this, (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }));
		}
		public void StopAllCoroutines() => Engine.StopRoutines(c => c.owner == this);
		public static void print(object message) => Debug.Log(message);
	}

	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal Func<bool> ready;
		internal int phase;
		internal bool done;
		internal Coroutine waiter;
	}
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		/// <summary>
		/// Holds a single type, unlike Unity's attribute, which also has m_Type1 and m_Type2 and
		/// constructors taking two or three types.
		/// </summary>
		public readonly Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}
}
