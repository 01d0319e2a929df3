// Stand-in of the Unity engine for running the game here: objects, game objects, components,
// transforms, behaviours and their coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public class ExecuteInEditMode : Attribute { }

	public enum Space { World, Self }

	public class Object
	{
		internal bool m_Destroyed;
		public string name;

		// The engine's null: a destroyed object compares equal to null.
		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }
		public static bool operator ==(Object a, Object b) { return IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object other) { return ReferenceEquals(this, other); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public static Object Instantiate(Object original) { return Engine.Clone(original, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Clone(original, position, rotation); }
		public static void Destroy(Object obj) { Engine.QueueDestroy(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? ((Component)target).gameObject;
			// Marks the root of the target's hierarchy, so a child keeps its whole tree across
			// loads. Unity applies it only to root objects and warns otherwise.
			go.transform.root.gameObject.m_DontDestroyOnLoad = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (go.activeInHierarchy)
				{
					Component c = go.GetComponent(type);
					if (c != null)
					{
						return c;
					}
				}
			}
			return null;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_Active = true;
		internal bool m_DontDestroyOnLoad;
		internal bool m_Asset;
		public string tag = "Untagged";
		public int layer;

		/// <summary>
		/// A Transform type among components (RectTransform) becomes the object's transform.
		/// </summary>
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			Type transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
			Attach((Component)Activator.CreateInstance(transformType, true));
			Engine.Register(this);
			foreach (Type t in components.Where(t => t != transformType))
			{
				AddComponent(t);
			}
		}

		public Transform transform { get { return (Transform)m_Components[0]; } }
		public bool activeSelf { get { return m_Active; } }
		public bool activeInHierarchy { get { return m_Active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		/// <summary>
		/// In the loaded scene: not destroyed and not part of a prefab asset.
		/// </summary>
		internal bool InScene { get { return !m_Destroyed && !transform.root.gameObject.m_Asset; } }

		internal void Attach(Component c)
		{
			c.m_GameObject = this;
			c.name = name;
			m_Components.Add(c);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			Engine.WakeTree(this);
			return c;
		}

		public Component GetComponent(Type type) { return m_Components.FirstOrDefault(c => type.IsInstanceOfType(c)); }
		public T GetComponent<T>() { return m_Components.OfType<T>().FirstOrDefault(); }
		public T[] GetComponents<T>() { return m_Components.OfType<T>().ToArray(); }

		public void SetActive(bool value)
		{
			if (m_Active == value)
			{
				return;
			}
			bool was = activeInHierarchy;
			m_Active = value;
			if (was != activeInHierarchy)
			{
				if (value)
				{
					Engine.WakeTree(this);
				}
				else
				{
					Engine.DisableTree(this);
				}
			}
		}
	}

	public class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject.transform; } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }

		public T GetComponentInParent<T>()
		{
			// Checks every ancestor whatever its active state, unlike Unity, which by default
			// skips inactive objects.
			for (Transform t = transform; t != null; t = t.parent)
			{
				T c = t.gameObject.GetComponent<T>();
				if (c != null)
				{
					return c;
				}
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> result = new List<T>();
			Collect(transform, includeInactive, result);
			return result.ToArray();
		}

		static void Collect<T>(Transform t, bool includeInactive, List<T> result)
		{
			if (!includeInactive && !t.gameObject.activeInHierarchy)
			{
				return;
			}
			result.AddRange(t.gameObject.m_Components.OfType<T>());
			foreach (Transform child in t.m_Children)
			{
				Collect(child, includeInactive, result);
			}
		}
	}

	public class Behaviour : Component
	{
		[SerializeField] private bool m_Enabled = true;

		/// <summary>
		/// Setting the flag sends no OnEnable or OnDisable and stops no coroutines, unlike Unity.
		/// While it is false, the frame loop only skips Update, LateUpdate and coroutine steps.
		/// </summary>
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
	}

	public sealed class Coroutine
	{
		internal IEnumerator m_Routine;
		internal bool m_Done;
		internal int m_ResumeFrame;
		internal float m_ResumeTime;
		internal Coroutine m_WaitFor;
	}

	public sealed class WaitForSeconds
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken;
		internal bool m_OnEnableSent;
		internal bool m_Started;
		internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

		/// <summary>
		/// Runs the routine to its first yield at once; the frame loop resumes it.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine c = new Coroutine { m_Routine = routine };
			m_Coroutines.Add(c);
			Step(c);
			return c;
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in m_Coroutines)
			{
				c.m_Done = true;
			}
			m_Coroutines.Clear();
		}

		internal void StepCoroutines()
		{
			foreach (Coroutine c in m_Coroutines.ToArray())
			{
				if (!c.m_Done && m_OnEnableSent && Time.frameCount >= c.m_ResumeFrame && Time.time >= c.m_ResumeTime - 1e-4f && (c.m_WaitFor == null || c.m_WaitFor.m_Done))
				{
					Step(c);
				}
			}
		}

		void Step(Coroutine c)
		{
			bool more;
			try
			{
				more = c.m_Routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (!more)
			{
				c.m_Done = true;
				m_Coroutines.Remove(c);
				return;
			}
			object current = c.m_Routine.Current;
			WaitForSeconds wait = current as WaitForSeconds;
			c.m_ResumeFrame = Time.frameCount + 1;
			c.m_ResumeTime = wait != null ? Time.time + wait.m_Seconds : 0f;
			c.m_WaitFor = current as Coroutine;
		}
	}

	public class ScriptableObject : Object
	{
		/// <summary>
		/// Only constructs the object; Unity's CreateInstance also sends Awake and OnEnable.
		/// </summary>
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)Activator.CreateInstance(typeof(T), true); }
	}

	public class Transform : Component
	{
		[SerializeField] private Vector3 m_LocalPosition;
		[SerializeField] private Quaternion m_LocalRotation = Quaternion.identity;
		[SerializeField] private Vector3 m_LocalScale = Vector3.one;
		private Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();

		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }

		Vector3 lossyScale { get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); } }

		public Vector3 position
		{
			get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
			set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
			set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}

		/// <summary>
		/// Setting the parent keeps the world position and rotation.
		/// </summary>
		public Transform parent
		{
			get { return m_Parent; }
			// Keeps world position and rotation but not world scale, whereas Unity also adjusts
			// localScale.
			set
			{
				Vector3 pos = position;
				Quaternion rot = rotation;
				SetParentLocal(value);
				position = pos;
				rotation = rot;
			}
		}

		internal void SetParentLocal(Transform value)
		{
			if (m_Parent != null)
			{
				m_Parent.m_Children.Remove(this);
			}
			m_Parent = value;
			if (value != null)
			{
				value.m_Children.Add(this);
			}
		}

		public Transform root { get { return m_Parent == null ? this : m_Parent.root; } }
		public int childCount { get { return m_Children.Count; } }
		public Transform GetChild(int index) { return m_Children[index]; }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 s = lossyScale;
			return Vector3.Scale(new Vector3(1f / s.x, 1f / s.y, 1f / s.z), Quaternion.Inverse(rotation) * (p - position));
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get
			{
				Vector3 x = InverseTransformPoint(position + Vector3.right);
				Vector3 y = InverseTransformPoint(position + Vector3.up);
				Vector3 z = InverseTransformPoint(position + Vector3.forward);
				Vector3 p = position;
				return new Matrix4x4(x, y, z, -(x * p.x + y * p.y + z * p.z));
			}
		}

		public void LookAt(Transform target, Vector3 worldUp)
		{
			rotation = Quaternion.LookRotation(target.position - position, worldUp);
		}

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			if (relativeTo == Space.Self)
			{
				m_LocalRotation = m_LocalRotation * q;
			}
			else
			{
				rotation = q * rotation;
			}
		}
	}

	/// <summary>
	/// No members of its own here; Unity's RectTransform adds anchors, pivot and size.
	/// </summary>
	public class RectTransform : Transform { }
}
