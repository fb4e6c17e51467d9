// Stand-in for Unity's built-in components: Collider/BoxCollider with Physics.Raycast, Camera (projection
// between screen, viewport and world), AudioSource/AudioClip (no sound device) and Animator (timed clips).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get => on; set => on = value; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero, size = Vector3.one;
		// Slab test in the box's own space; the ray parameter stays the world distance.
		internal bool Hit(Ray ray, out float distance)
		{
			Vector3 o = transform.InverseTransformPoint(ray.origin), d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				float min = center[i] - size[i] / 2, max = center[i] + size[i] / 2;
				if (Mathf.Abs(d[i]) < 1e-9f) { if (o[i] < min || o[i] > max) near = float.NaN; continue; }
				float a = (min - o[i]) / d[i], b = (max - o[i]) / d[i];
				near = Math.Max(near, Math.Min(a, b));
				far = Math.Min(far, Math.Max(a, b));
			}
			distance = near;
			return near <= far && near >= 0;
		}
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public float distance;
		public Collider collider;
		public Transform transform => collider == null ? null : collider.transform;
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		// Enabled BoxColliders of active objects whose layer is in the mask, nearest first.
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			var hits = new List<RaycastHit>();
			foreach (var g in Engine.objects)
				if ((layerMask & 1 << g.layer) != 0 && g.activeInHierarchy)
					foreach (var b in g.comps.OfType<BoxCollider>())
						if (b.enabled && b.Hit(ray, out float d) && d <= maxDistance)
							hits.Add(new RaycastHit { point = ray.GetPoint(d), distance = d, collider = b });
			return hits.OrderBy(h => h.distance).ToArray();
		}
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			var hits = RaycastAll(ray, maxDistance, layerMask);
			hitInfo = hits.FirstOrDefault();
			return hits.Length > 0;
		}
	}

	// Orthographic, with the clip planes of a UI camera; it looks along its transform's forward.
	public class Camera : Behaviour
	{
		public float orthographicSize = 1f, nearClipPlane = -10f;
		public RenderTexture targetTexture;
		public bool isOrthoGraphic => true;
		public float aspect => (float)Screen.width / Screen.height;
		public int pixelWidth => Screen.width;
		public int pixelHeight => Screen.height;

		// Set only while a camera renders, as in Unity.
		public static Camera current { get; private set; }

		// Nothing is drawn: the target keeps its blank pixels.
		public void Render() { current = this; current = null; }

		Vector3 Local(float vx, float vy, float z)
		{
			float h = orthographicSize;
			return new Vector3((vx * 2 - 1) * h * aspect, (vy * 2 - 1) * h, z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 v) => transform.position + transform.rotation * Local(v.x, v.y, v.z);
		public Vector3 WorldToViewportPoint(Vector3 w)
		{
			var l = Quaternion.Inverse(transform.rotation) * (w - transform.position);
			float h = orthographicSize;
			return new Vector3(l.x / (h * aspect) * 0.5f + 0.5f, l.y / h * 0.5f + 0.5f, l.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 w)
		{
			var v = WorldToViewportPoint(w);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}
		public Ray ScreenPointToRay(Vector3 s)
		{
			float vx = s.x / pixelWidth, vy = s.y / pixelHeight;
			return new Ray(ViewportToWorldPoint(new Vector3(vx, vy, nearClipPlane)), transform.forward);
		}
	}

	public class AudioClip : Object
	{
		public float length;
		public AudioClip(string name, float length = 1f) { this.name = name; this.length = length; }
	}

	// Plays nothing aloud: keeps its state, says what starts and stops, and ends a clip after its length.
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public float pitch = 1f;
		float ends;
		public bool isPlaying { get; private set; }
		public void Play()
		{
			if (clip == null) return;
			if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
			isPlaying = true;
			ends = Time.realtimeSinceStartup + clip.length / pitch;
			Console.WriteLine("sound play: " + clip.name);
		}
		public void Stop()
		{
			if (isPlaying) Console.WriteLine("sound stop: " + clip.name);
			isPlaying = false;
		}
		void Update() { if (isPlaying && !loop && Time.realtimeSinceStartup >= ends) isPlaying = false; }
		void OnDisable() => Stop();
	}

	// Plays one clip of `length` seconds of game time from the start when enabled, or from a given time when
	// told to Play, then sends "OnAnimationEnd" to its object, as the clip's closing animation event would.
	public class Animator : Behaviour
	{
		public float length = 1f;
		float played = -1f;
		// Without a time, a state already playing (or held at its end) carries on; a time restarts it there.
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			if (float.IsNegativeInfinity(normalizedTime)) { if (played < 0) played = 0f; }
			else played = normalizedTime * length;
		}
		void OnEnable() => played = 0f;
		void Update()
		{
			if (played < 0 || played >= length) return;
			played += Time.deltaTime;
			if (played < length) return;
			SendMessage("OnAnimationEnd", null, SendMessageOptions.DontRequireReceiver);
		}
	}
}
