// Stand-in of the Unity engine for running the game here: the player's frame loop, scene loading,
// Instantiate and Destroy, the messages sent to behaviours, and the host program's handle on them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// The host's handle on the engine: it registers the scenes in build order, starts the player
	/// and runs the frames.
	/// </summary>
	public static class Engine
	{
		/// <summary>
		/// Every frame advances the clock by exactly this step, unlike Unity, where deltaTime is
		/// measured each frame, so 50 frames make one second of Time.time.
		/// </summary>
		public const float DeltaTime = 0.02f;

		static readonly List<KeyValuePair<string, Action>> s_Scenes = new List<KeyValuePair<string, Action>>();
		static readonly List<GameObject> s_Objects = new List<GameObject>();
		static readonly List<Object> s_DestroyQueue = new List<Object>();
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> s_Methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
		static int s_Building;
		internal static string s_PendingLoad;
		internal static string s_LoadedLevel;

		public static bool QuitRequested { get; internal set; }

		internal static int SceneCount { get { return s_Scenes.Count; } }

		public static void RegisterScene(string name, Action build)
		{
			s_Scenes.Add(new KeyValuePair<string, Action>(name, build));
		}

		/// <summary>
		/// Starts the player afresh: every object goes, the clock and input restart, scene 0 loads.
		/// </summary>
		public static void Start()
		{
			Time.s_Frame = 0;
			QuitRequested = false;
			s_PendingLoad = null;
			Input.Reset();
			Load(s_Scenes[0].Key, true);
			ProcessDestroys();
		}

		/// <summary>
		/// Marks a prefab asset: it and its children stay out of the scene and get no messages.
		/// </summary>
		public static T Prefab<T>(T obj) where T : Object
		{
			GameObject go = obj as GameObject ?? ((Component)(Object)obj).gameObject;
			go.m_Asset = true;
			return obj;
		}

		public static GameObject[] SceneRoots()
		{
			return SceneObjects().Where(go => go.transform.parent == null).ToArray();
		}

		internal static GameObject[] SceneObjects()
		{
			lock (s_Objects)
			{
				return s_Objects.Where(go => go.InScene).ToArray();
			}
		}

		internal static void Register(GameObject go)
		{
			lock (s_Objects)
			{
				s_Objects.Add(go);
			}
		}

		/// <summary>
		/// One frame: Start for new behaviours, Update, coroutines, animators, LateUpdate, then the
		/// destroys and a pending scene load.
		/// </summary>
		public static void Frame()
		{
			// A frame takes real time in a player, so worker threads get to run between frames.
			System.Threading.Thread.Sleep(1);
			Time.s_Frame++;
			Component[] components = SceneObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.m_Components).ToArray();
			MonoBehaviour[] behaviours = components.OfType<MonoBehaviour>().ToArray();
			foreach (MonoBehaviour b in behaviours)
			{
				if (Running(b) && !b.m_Started)
				{
					b.m_Started = true;
					IEnumerator routine = Send(b, "Start") as IEnumerator;
					if (routine != null)
					{
						b.StartCoroutine(routine);
					}
				}
			}
			SendAll(behaviours, "Update");
			foreach (MonoBehaviour b in behaviours)
			{
				if (Running(b))
				{
					b.StepCoroutines();
				}
			}
			foreach (Animator a in components.OfType<Animator>())
			{
				if (!a.m_Destroyed && a.enabled && a.gameObject.activeInHierarchy)
				{
					a.Advance(DeltaTime);
				}
			}
			SendAll(behaviours, "LateUpdate");

			ProcessDestroys();
			if (s_PendingLoad != null)
			{
				string level = s_PendingLoad;
				s_PendingLoad = null;
				Load(level, false);
				ProcessDestroys();
			}
		}

		static bool Running(MonoBehaviour b)
		{
			return !b.m_Destroyed && b.m_OnEnableSent && b.enabled;
		}

		static void SendAll(MonoBehaviour[] behaviours, string method)
		{
			foreach (MonoBehaviour b in behaviours)
			{
				if (Running(b) && b.m_Started)
				{
					Send(b, method);
				}
			}
		}

		static void Load(string level, bool everything)
		{
			int index = s_Scenes.FindIndex(s => s.Key == level);
			if (index < 0)
			{
				Debug.LogError("Level '" + level + "' is not in the build");
				return;
			}
			foreach (GameObject go in SceneRoots())
			{
				if (everything || !go.m_DontDestroyOnLoad)
				{
					DestroyNow(go);
				}
			}
			lock (s_Objects)
			{
				s_Objects.RemoveAll(go => !go.InScene);
			}
			GameObject[] survivors = SceneRoots();
			s_LoadedLevel = level;
			Console.WriteLine("Loaded scene " + level);
			s_Building++;
			s_Scenes[index].Value();
			s_Building--;
			foreach (GameObject go in SceneRoots().Except(survivors))
			{
				WakeTree(go);
			}
		}

		/// <summary>
		/// Awake, then OnEnable, for the behaviours of an object that is active in the scene, and
		/// down its active children.
		/// </summary>
		internal static void WakeTree(GameObject go)
		{
			if (s_Building > 0 || !go.InScene || !go.activeInHierarchy)
			{
				return;
			}
			foreach (MonoBehaviour mb in go.m_Components.OfType<MonoBehaviour>().ToArray())
			{
				if (!mb.m_Awoken && go.activeInHierarchy)
				{
					mb.m_Awoken = true;
					Send(mb, "Awake");
				}
				if (mb.m_Awoken && !mb.m_OnEnableSent && mb.enabled && go.activeInHierarchy && !mb.m_Destroyed)
				{
					mb.m_OnEnableSent = true;
					Send(mb, "OnEnable");
				}
			}
			foreach (Transform child in go.transform.m_Children.ToArray())
			{
				WakeTree(child.gameObject);
			}
		}

		internal static void DisableTree(GameObject go)
		{
			foreach (MonoBehaviour mb in go.m_Components.OfType<MonoBehaviour>().ToArray())
			{
				Disable(mb);
			}
			foreach (Transform child in go.transform.m_Children.ToArray())
			{
				DisableTree(child.gameObject);
			}
		}

		static void Disable(MonoBehaviour mb)
		{
			if (mb.m_OnEnableSent)
			{
				mb.m_OnEnableSent = false;
				Send(mb, "OnDisable");
			}
			mb.StopAllCoroutines();
		}

		internal static void QueueDestroy(Object obj)
		{
			if (obj != null)
			{
				s_DestroyQueue.Add(obj);
			}
		}

		static void ProcessDestroys()
		{
			while (s_DestroyQueue.Count > 0)
			{
				Object[] queue = s_DestroyQueue.ToArray();
				s_DestroyQueue.Clear();
				foreach (Object obj in queue)
				{
					DestroyNow(obj);
				}
			}
			lock (s_Objects)
			{
				s_Objects.RemoveAll(go => go.m_Destroyed);
			}
		}

		static void DestroyNow(Object obj)
		{
			if (obj.m_Destroyed)
			{
				return;
			}
			GameObject go = obj as GameObject;
			Component component = obj as Component;
			if (go != null)
			{
				foreach (Transform child in go.transform.m_Children.ToArray())
				{
					DestroyNow(child.gameObject);
				}
				foreach (Component c in go.m_Components.ToArray())
				{
					DestroyComponent(c);
				}
				go.transform.SetParentLocal(null);
				go.m_Destroyed = true;
			}
			else if (component != null)
			{
				DestroyComponent(component);
				component.gameObject.m_Components.Remove(component);
			}
			else
			{
				obj.m_Destroyed = true;
			}
		}

		static void DestroyComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				Disable(mb);
				if (mb.m_Awoken)
				{
					Send(mb, "OnDestroy");
				}
			}
			c.m_Destroyed = true;
		}

		/// <summary>
		/// Copies the original's whole hierarchy: new components with their public and
		/// [SerializeField] fields, references into the hierarchy pointing at the copies.
		/// </summary>
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			s_Building++;
			GameObject copy = CloneTree(source, null, map);
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component)
				{
					CopyFields(pair.Key, pair.Value, map);
				}
			}
			s_Building--;
			copy.name = source.name + "(Clone)";
			if (position.HasValue)
			{
				copy.transform.position = position.Value;
				copy.transform.rotation = rotation.Value;
			}
			WakeTree(copy);
			return map[original];
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name, source.transform.GetType());
			copy.m_Active = source.m_Active;
			copy.tag = source.tag;
			copy.layer = source.layer;
			copy.transform.SetParentLocal(parent);
			map[source] = copy;
			map[source.transform] = copy.transform;
			// Waking is suspended while cloning, so the copies get their messages once all is set.
			foreach (Component c in source.m_Components.Skip(1))
			{
				map[c] = copy.AddComponent(c.GetType());
			}
			foreach (Transform child in source.transform.m_Children)
			{
				CloneTree(child.gameObject, copy.transform, map);
			}
			return copy;
		}

		static void CopyFields(Object source, Object copy, Dictionary<Object, Object> map)
		{
			for (Type t = source.GetType(); t != typeof(Component); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && (f.Attributes & FieldAttributes.NotSerialized) == 0 && !f.IsInitOnly)
					{
						f.SetValue(copy, Remap(f.GetValue(source), map));
					}
				}
			}
		}

		/// <summary>
		/// Only direct Object references and arrays of Object are remapped to the copies. Other
		/// arrays, lists and nested serializable objects stay shared with the original, whereas
		/// Unity's serializing copy gives the clone its own.
		/// </summary>
		static object Remap(object value, Dictionary<Object, Object> map)
		{
			Object obj = value as Object;
			Array array = value as Array;
			Object mapped;
			if (!ReferenceEquals(obj, null))
			{
				return map.TryGetValue(obj, out mapped) ? mapped : obj;
			}
			if (array != null && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
			{
				Array copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++)
				{
					copy.SetValue(Remap(array.GetValue(i), map), i);
				}
				return copy;
			}
			return value;
		}

		/// <summary>
		/// Calls the parameterless method of that name, whatever its access, as the engine sends
		/// its messages; an exception is logged and the frame goes on.
		/// </summary>
		internal static object Send(MonoBehaviour mb, string method)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(mb.GetType(), method);
			MethodInfo info;
			if (!s_Methods.TryGetValue(key, out info))
			{
				for (Type t = key.Key; info == null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				}
				s_Methods[key] = info;
			}
			if (info == null)
			{
				return null;
			}
			try
			{
				return info.Invoke(mb, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		internal static void SendMessage(GameObject go, string method)
		{
			foreach (MonoBehaviour mb in go.m_Components.OfType<MonoBehaviour>().ToArray())
			{
				if (!mb.m_Destroyed)
				{
					Send(mb, method);
				}
			}
		}
	}

	public static class Time
	{
		internal static int s_Frame;

		public static int frameCount { get { return s_Frame; } }
		public static float deltaTime { get { return Engine.DeltaTime; } }
		public static float unscaledDeltaTime { get { return Engine.DeltaTime; } }
		public static float time { get { return s_Frame * Engine.DeltaTime; } }
		public static float unscaledTime { get { return time; } }
	}

	/// <summary>
	/// The web player streams the levels after the first over the first seconds: level i is in
	/// after 1.5 * i seconds.
	/// </summary>
	public static class Application
	{
		const int LevelBytes = 256 * 1024;
		const float SecondsPerLevel = 1.5f;

		public static int levelCount { get { return Engine.SceneCount; } }
		public static string loadedLevelName { get { return Engine.s_LoadedLevel; } }

		/// <summary>
		/// Counts 256 KiB per level times its progress. With three levels at 1.5 seconds that is (1
		/// + 1 + 0.5) × 262144 = 655360 bytes, and the figure never reflects a real download.
		/// </summary>
		public static int streamedBytes
		{
			get
			{
				float levels = 0f;
				for (int i = 0; i < levelCount; i++)
				{
					levels += GetStreamProgressForLevel(i);
				}
				return (int)(levels * LevelBytes);
			}
		}

		/// <summary>
		/// Progress here depends only on the clock, not on downloaded data as in the web player.
		/// Level 2 is at 0.5 after 1.5 seconds and complete after 3.
		/// </summary>
		public static float GetStreamProgressForLevel(int levelIndex)
		{
			return levelIndex <= 0 ? 1f : Mathf.Clamp01(Time.unscaledTime / (SecondsPerLevel * levelIndex));
		}

		public static bool CanStreamedLevelBeLoaded(int levelIndex)
		{
			return GetStreamProgressForLevel(levelIndex) >= 1f;
		}

		public static void LoadLevel(string name)
		{
			Engine.s_PendingLoad = name;
		}

		/// <summary>
		/// Only raises QuitRequested for the host to read; unlike a Unity player, nothing closes.
		/// </summary>
		public static void Quit()
		{
			Console.WriteLine("Quit");
			Engine.QuitRequested = true;
		}

		/// <summary>
		/// Only prints the script; nothing runs it the way the web player's page would.
		/// </summary>
		public static void ExternalEval(string script)
		{
			Console.WriteLine("ExternalEval: " + script);
		}
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
	}

	/// <summary>
	/// Input from the events the host feeds: a press is down on the next frame and up on the one
	/// after.
	/// </summary>
	public static class Input
	{
		static readonly Dictionary<int, int> s_DownFrame = new Dictionary<int, int>();

		public static Vector3 mousePosition { get; set; }

		/// <summary>
		/// Mouse buttons are stored under negative codes, -1 - button, so button 0 is -1 and cannot
		/// clash with a KeyCode.
		/// </summary>
		public static void Press(int mouseButton) { s_DownFrame[-1 - mouseButton] = Time.frameCount + 1; }
		public static void Press(KeyCode key) { s_DownFrame[(int)key] = Time.frameCount + 1; }

		public static bool GetMouseButtonDown(int button) { return IsDown(-1 - button, 0); }
		public static bool GetMouseButtonUp(int button) { return IsDown(-1 - button, 1); }
		public static bool GetKeyUp(KeyCode key) { return IsDown((int)key, 1); }
		public static bool anyKeyDown { get { return s_DownFrame.Values.Contains(Time.frameCount); } }

		static bool IsDown(int code, int framesLater)
		{
			int frame;
			return s_DownFrame.TryGetValue(code, out frame) && frame + framesLater == Time.frameCount;
		}

		internal static void Reset()
		{
			s_DownFrame.Clear();
			mousePosition = Vector3.zero;
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
	}

	public static class Random
	{
		/// <summary>
		/// The seed is fixed at 0, so every run draws the same numbers unless InitState is called,
		/// unlike Unity, which seeds at random on startup.
		/// </summary>
		static System.Random s_Random = new System.Random(0);

		public static void InitState(int seed) { s_Random = new System.Random(seed); }

		public static float value { get { return (float)s_Random.NextDouble(); } }

		public static int Range(int min, int max) { return max > min ? s_Random.Next(min, max) : min; }

		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 v;
				do
				{
					v = new Vector3(value * 2f - 1f, value * 2f - 1f, value * 2f - 1f);
				} while (v.sqrMagnitude > 1f);
				return v;
			}
		}
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();

		public static void Register(string path, Object asset) { s_Assets[path] = asset; }

		/// <summary>
		/// Assets come only from the Register table, not from a Resources folder, and an
		/// unregistered path gives null.
		/// </summary>
		public static T Load<T>(string path) where T : Object
		{
			Object asset;
			s_Assets.TryGetValue(path, out asset);
			GameObject go = asset as GameObject;
			return asset as T ?? (go != null ? go.GetComponent(typeof(T)) as T : null);
		}
	}

	public static class QualitySettings
	{
		static int s_Level;
		/// <summary>
		/// Starts empty, unlike Unity's list from the project settings. So SetQualityLevel keeps
		/// level 0 until names is filled: Min(5, -1) = -1, then Max(0, -1) = 0.
		/// </summary>
		public static string[] names = new string[0];

		public static int GetQualityLevel() { return s_Level; }
		public static void SetQualityLevel(int index) { s_Level = Math.Max(0, Math.Min(index, names.Length - 1)); }
	}

	public static class AudioListener
	{
		public static float volume = 1f;
	}

	public struct LayerMask
	{
		/// <summary>
		/// The layer table of the project settings, filled by the host.
		/// </summary>
		public static readonly string[] Names = new string[32];

		public int value;

		public static implicit operator LayerMask(int mask) { return new LayerMask { value = mask }; }
		public static int NameToLayer(string layerName) { return Array.IndexOf(Names, layerName); }
	}

	public class AsyncOperation
	{
		public bool isDone;
	}
}
