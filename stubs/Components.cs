// Stand-in of the Unity engine for running the game here: the camera, the ray test against box
// colliders, the animator with its clips and events, particles, audio, meshes and gizmos. Nothing is
// rendered.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public int pixelWidth = 1024;
		public int pixelHeight = 768;

		/// <summary>
		/// The active camera tagged MainCamera.
		/// </summary>
		public static Camera main
		{
			get
			{
				GameObject go = Engine.SceneObjects().FirstOrDefault(o => o.activeInHierarchy && o.tag == "MainCamera" && o.GetComponent<Camera>() != null);
				return go != null ? go.GetComponent<Camera>() : null;
			}
		}

		float TanHalfFov { get { return (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }
		float Aspect { get { return (float)pixelWidth / pixelHeight; } }

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 local = new Vector3((2f * position.x / pixelWidth - 1f) * TanHalfFov * Aspect, (2f * position.y / pixelHeight - 1f) * TanHalfFov, 1f);
			return new Ray(transform.position, transform.rotation * local);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			return new Vector3((local.x / local.z / (TanHalfFov * Aspect) + 1f) * pixelWidth * 0.5f, (local.y / local.z / TanHalfFov + 1f) * pixelHeight * 0.5f, local.z);
		}
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public float distance;
		public Transform transform;
	}

	/// <summary>
	/// A box of the given size around center, in the transform's space.
	/// </summary>
	public class BoxCollider : Component
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal bool Intersect(Ray ray, out float distance)
		{
			Matrix4x4 m = transform.worldToLocalMatrix;
			Vector3 o = m.MultiplyPoint3x4(ray.origin);
			Vector3 d = m.MultiplyVector(ray.direction);
			float[] origin = { o.x, o.y, o.z };
			float[] dir = { d.x, d.y, d.z };
			float[] min = { center.x - size.x * 0.5f, center.y - size.y * 0.5f, center.z - size.z * 0.5f };
			float[] max = { center.x + size.x * 0.5f, center.y + size.y * 0.5f, center.z + size.z * 0.5f };
			// The map is affine, so the ray parameter in local space is the world distance.
			float near = 0f, far = float.MaxValue;
			for (int i = 0; i < 3; i++)
			{
				if (System.Math.Abs(dir[i]) < 1e-8f)
				{
					if (origin[i] < min[i] || origin[i] > max[i])
					{
						near = float.MaxValue;
					}
					continue;
				}
				float t1 = (min[i] - origin[i]) / dir[i];
				float t2 = (max[i] - origin[i]) / dir[i];
				near = System.Math.Max(near, System.Math.Min(t1, t2));
				far = System.Math.Min(far, System.Math.Max(t1, t2));
			}
			distance = near;
			return near <= far;
		}
	}

	public static class Physics
	{
		/// <summary>
		/// The nearest box collider on the mask's layers that the ray hits within maxDistance.
		/// </summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit { distance = float.MaxValue };
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
				{
					continue;
				}
				foreach (BoxCollider box in go.GetComponents<BoxCollider>())
				{
					float distance;
					if (box.Intersect(ray, out distance) && distance <= maxDistance && distance < hitInfo.distance)
					{
						hitInfo = new RaycastHit { point = ray.origin + ray.direction * distance, distance = distance, transform = go.transform };
					}
				}
			}
			return hitInfo.transform != null;
		}
	}

	/// <summary>
	/// Plays the clips the scene gives it, a clip per state or trigger name; a clip's events call the
	/// named method on the object's behaviours when its time is reached.
	/// </summary>
	public class Animator : Behaviour
	{
		sealed class Clip
		{
			public float Length;
			public (float time, string method)[] Events;
		}

		[SerializeField] private Dictionary<string, Clip> m_Clips = new Dictionary<string, Clip>();
		[SerializeField] private string m_State = "";
		[SerializeField] private string m_LastTrigger = "";
		[SerializeField] private float m_ClipTime = -1f;
		private readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();

		/// <summary>
		/// State, last trigger and the bools that are set, for the host's screen.
		/// </summary>
		public string StateSummary
		{
			get { return "state " + m_State + ", trigger " + m_LastTrigger + string.Concat(m_Bools.Where(b => b.Value).Select(b => ", " + b.Key)); }
		}

		public void AddClip(string state, float length, params (float time, string method)[] events)
		{
			m_Clips[state] = new Clip { Length = length, Events = events };
		}

		public void Play(string stateName)
		{
			m_State = stateName;
			m_ClipTime = m_Clips.ContainsKey(stateName) ? 0f : -1f;
		}

		public void CrossFade(string stateName, float transitionDuration) { Play(stateName); }

		public void SetTrigger(string name)
		{
			m_LastTrigger = name;
			if (m_Clips.ContainsKey(name))
			{
				Play(name);
			}
		}

		public void SetBool(string name, bool value) { m_Bools[name] = value; }

		internal void Advance(float deltaTime)
		{
			Clip clip;
			if (m_ClipTime < 0f || !m_Clips.TryGetValue(m_State, out clip))
			{
				return;
			}
			string state = m_State;
			float from = m_ClipTime;
			m_ClipTime += deltaTime;
			bool end = m_ClipTime >= clip.Length;
			foreach (var e in clip.Events)
			{
				if (e.time >= from && (e.time < m_ClipTime || end))
				{
					Engine.SendMessage(gameObject, e.method);
				}
			}
			if (end && m_State == state && m_ClipTime >= clip.Length)
			{
				m_ClipTime = -1f;
			}
		}
	}

	/// <summary>
	/// Alive for its duration after Play.
	/// </summary>
	public class ParticleSystem : Component
	{
		public float duration = 1f;
		private float m_AliveUntil = -1f;
		private bool m_Playing;

		public bool isPlaying { get { return m_Playing && IsAlive(); } }

		public void Play()
		{
			m_Playing = true;
			m_AliveUntil = Time.time + duration;
		}

		public void Stop(bool withChildren = true) { m_Playing = false; }
		public void Clear(bool withChildren = true) { m_AliveUntil = -1f; }
		public bool IsAlive(bool withChildren = true) { return Time.time < m_AliveUntil; }
	}

	public class AudioSource : Behaviour
	{
		public float volume = 1f;
		public bool mute;
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public int[] triangles = new int[0];
		public Vector3[] normals = new Vector3[0];

		// Hints for the renderer, which this stand-in does not have.
		public void MarkDynamic() { }
		public void RecalculateBounds() { }

		public void Clear()
		{
			vertices = new Vector3[0];
			triangles = new int[0];
			normals = new Vector3[0];
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
	}

	public class MeshRenderer : Component
	{
		public Material sharedMaterial;
	}

	public class Material : Object
	{
		private readonly Dictionary<string, Vector2> m_TextureScales = new Dictionary<string, Vector2>();

		public void SetTextureScale(string propertyName, Vector2 scale) { m_TextureScales[propertyName] = scale; }
		public Vector2 GetTextureScale(string propertyName) { return m_TextureScales[propertyName]; }
	}

	/// <summary>
	/// Gizmos are drawn by the editor only, so nothing is drawn here.
	/// </summary>
	public static class Gizmos
	{
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}
}
