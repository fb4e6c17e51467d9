// Stand-in for Unity's GameObject (active state, components, Find, SendMessage) and Transform (hierarchy,
// local and world position, rotation and scale, Find by child name or path).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> comps = new List<Component>();
		internal bool self = true, keep, asset;
		/// <summary>
		/// Any string is accepted here, unlike Unity, which throws when the tag is not defined in
		/// the project.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is stored here, unlike Unity, which only takes layers 0 to 31 and logs an error
		/// for other values.
		/// </summary>
		public int layer { get; set; }
		public Transform transform { get; }
		public GameObject gameObject => this;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { go = this };
			comps.Add(transform);
			Engine.objects.Add(this);
		}

		public bool activeSelf => self;
		// A prefab (Engine.Prefab) is never active in the hierarchy, so it gets no callbacks and is not found.
		public bool activeInHierarchy => self && ((object)transform.p == null ? !asset : transform.p.go.activeInHierarchy);
		public void SetActive(bool value)
		{
			if (self == value) return;
			bool was = activeInHierarchy;
			self = value;
			Engine.Changed(this, was);
		}
		internal void Activate()
		{
			foreach (var c in comps.ToArray()) c.Activate();
			foreach (var t in transform.children.ToArray()) if (t.go.self) t.go.Activate();
		}
		internal void Deactivate()
		{
			foreach (var c in comps.ToArray())
			{
				c.Disable();
				Engine.StopRoutines(r => r.owner == c);
			}
			foreach (var t in transform.children.ToArray()) if (t.go.self) t.go.Deactivate();
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			comps.Add(c);
			if (!Engine.building && activeInHierarchy) c.Activate();
			return c;
		}
		public T GetComponent<T>()
		{
			foreach (var c in comps) if (c is T t) return t;
			return default;
		}
		public Component GetComponent(Type type) => comps.FirstOrDefault(type.IsInstanceOfType);
		public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
		// Depth first from this object; inactive objects are skipped unless asked for.
		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
			(includeInactive || activeInHierarchy ? Tree(includeInactive) : Enumerable.Empty<GameObject>()).SelectMany(g => g.comps.OfType<T>()).ToArray();
		internal IEnumerable<GameObject> Tree(bool all)
		{
			yield return this;
			foreach (var t in transform.children.ToArray())
				if (all || t.go.self) foreach (var g in t.go.Tree(all)) yield return g;
		}

		// Reaches the method of that name, whatever its access, on every component of an active object.
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool got = false;
			if (activeInHierarchy)
				foreach (var c in comps.ToArray())
				{
					var m = Engine.Method(c.GetType(), methodName, value == null ? 0 : 1) ?? Engine.Method(c.GetType(), methodName, value == null ? 1 : 0);
					if (m == null || c.destroyed) continue;
					got = true;
					Engine.Invoke(c, m, m.GetParameters().Length == 0 ? null : new[] { value });
				}
			if (!got && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// Active objects only, by exact name or by a path of names ending at the object ("Panel/Button").
		public static GameObject Find(string name) => Engine.objects.FirstOrDefault(g => g.activeInHierarchy && g.transform.Matches(name));

		internal GameObject CloneTree(Transform parent, Dictionary<Object, Object> map)
		{
			var g = new GameObject(name) { tag = tag, layer = layer, self = self };
			map[this] = g;
			map[transform] = g.transform;
			g.transform.localPosition = transform.localPosition;
			g.transform.localRotation = transform.localRotation;
			g.transform.localScale = transform.localScale;
			g.transform.Attach(parent);
			foreach (var c in comps) if (!(c is Transform)) g.comps.Add((Component)(map[c] = c.CloneTo(g)));
			foreach (var t in transform.children) t.go.CloneTree(g.transform, map);
			return g;
		}
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform p;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent { get => p; set => SetParent(value); }
		public Transform root => (object)p == null ? this : p.root;
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
		// A child name or a path of child names; inactive children count.
		public Transform Find(string path)
		{
			var t = this;
			foreach (var part in path.Split('/'))
				if ((t = t.children.FirstOrDefault(c => c.name == part)) == null) return null;
			return t;
		}
		public Transform FindChild(string path) => Find(path);
		internal bool Matches(string path)
		{
			int i = path.LastIndexOf('/');
			if (i < 0) return name == path;
			return name == path.Substring(i + 1) && (object)p != null && p.Matches(path.Substring(0, i));
		}

		// Keeps the world position, rotation and scale unless told otherwise, as setting parent does.
		public void SetParent(Transform newParent, bool worldPositionStays = true)
		{
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			bool was = go.activeInHierarchy;
			Attach(newParent);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				localScale = newParent == null ? scale : Vector3.Scale(scale, Inverse(newParent.lossyScale));
			}
			Engine.Changed(go, was);
		}
		internal void Attach(Transform newParent)
		{
			p?.children.Remove(this);
			p = newParent;
			p?.children.Add(this);
		}

		public Vector3 position
		{
			get => (object)p == null ? localPosition : p.TransformPoint(localPosition);
			set => localPosition = (object)p == null ? value : p.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => (object)p == null ? localRotation : p.rotation * localRotation;
			set => localRotation = (object)p == null ? value : Quaternion.Inverse(p.rotation) * value;
		}
		public Vector3 lossyScale => (object)p == null ? localScale : Vector3.Scale(p.lossyScale, localScale);
		/// <summary>
		/// Read-only here, unlike Unity, where localEulerAngles can also be set.
		/// </summary>
		public Vector3 localEulerAngles => localRotation.eulerAngles;
		/// <summary>
		/// Read-only here, unlike Unity, where setting forward turns the transform to face that
		/// way.
		/// </summary>
		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 TransformPoint(Vector3 v)
		{
			v = localPosition + localRotation * Vector3.Scale(localScale, v);
			return (object)p == null ? v : p.TransformPoint(v);
		}
		public Vector3 InverseTransformPoint(Vector3 v)
		{
			if ((object)p != null) v = p.InverseTransformPoint(v);
			return Vector3.Scale(Quaternion.Inverse(localRotation) * (v - localPosition), Inverse(localScale));
		}
		static Vector3 Inverse(Vector3 s) => new Vector3(1 / s.x, 1 / s.y, 1 / s.z);
	}
}
