using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Does the engine player's part on the stand-in: registers the scenes in build order, fills the
/// project settings, starts at scene 0 and turns each command line into the user's input.
/// </summary>
public static class Host
{
	public static void Main(string[] args)
	{
		int seed = 1;
		TextReader input = Console.In;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--seed")
			{
				seed = int.Parse(args[++i]);
			}
			else
			{
				input = File.OpenText(args[i]);
			}
		}
		Start(seed);
		string line;
		while (!Engine.QuitRequested && (line = input.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#"))
			{
				continue;
			}
			Console.WriteLine("> " + line);
			try
			{
				Execute(line);
			}
			catch (Exception e)
			{
				Console.WriteLine("Error: " + e.GetBaseException().Message);
			}
		}
	}

	public static void Start(int seed)
	{
		if (Application.levelCount == 0)
		{
			Engine.RegisterScene("Intro", Scenes.Intro);
			Engine.RegisterScene("Mainmenu", Scenes.Mainmenu);
			Engine.RegisterScene("Game", Scenes.Game);
			LayerMask.Names[8] = "Terrain";
			LayerMask.Names[9] = "Barn";
			QualitySettings.names = new[] { "Low", "Medium", "High" };
			Resources.Register("UI/HitPoint", Scenes.HitPointBubble());
		}
		UnityEngine.Random.InitState(seed);
		Engine.Start();
	}

	public static void Execute(string line)
	{
		string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		switch (w[0])
		{
			case "wait": Wait(float.Parse(w[1], CultureInfo.InvariantCulture)); break;
			case "click": Click(int.Parse(w[1]), int.Parse(w[2]), 0); break;
			case "rclick": Click(int.Parse(w[1]), int.Parse(w[2]), 1); break;
			case "key": Key((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true)); break;
			case "button": Button(w[1]); break;
			case "pick": Pick(w[1]); break;
			case "slider": Slider(w[1], float.Parse(w[2], CultureInfo.InvariantCulture)); break;
			case "show": Console.Write(Show()); break;
			default: Console.WriteLine("Unknown command " + w[0]); break;
		}
	}

	/// <summary>
	/// Runs frames for that much game time.
	/// </summary>
	public static void Wait(float seconds)
	{
		for (int i = (int)Math.Round(seconds / Engine.DeltaTime); i > 0 && !Engine.QuitRequested; i--)
		{
			Engine.Frame();
		}
	}

	/// <summary>
	/// Points at the hex (R, S) through the main camera for a frame, then presses and releases the
	/// mouse button (0 left, 1 right) on the two frames after.
	/// </summary>
	public static void Click(int r, int s, int button)
	{
		if (HexMap.Instance == null)
		{
			Console.WriteLine("No hex map in this scene");
			return;
		}
		EventSystem.PointerOnUI = false;
		Vector3 field = CivMath._2DTo3D(HexMap.Instance.SamplePosition(new RSIndex(r, s)));
		Input.mousePosition = Camera.main.WorldToScreenPoint(field);
		Engine.Frame();
		Input.Press(button);
		Engine.Frame();
		Engine.Frame();
	}

	public static void Key(KeyCode key)
	{
		Input.Press(key);
		Engine.Frame();
		Engine.Frame();
	}

	/// <summary>
	/// What a UI button wired to the method does: calls it on the first active component that has
	/// it, in a frame of its own.
	/// </summary>
	public static void Button(string method)
	{
		foreach (MonoBehaviour mb in ActiveObjects().SelectMany(go => go.GetComponents<MonoBehaviour>()))
		{
			MethodInfo info = mb.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
			if (info != null && mb.enabled)
			{
				info.Invoke(mb, null);
				Engine.Frame();
				return;
			}
		}
		Console.WriteLine("No active component has " + method);
	}

	/// <summary>
	/// Clicks the active UI element of that name; the pointer stays on the UI until the next click
	/// on the map.
	/// </summary>
	public static void Pick(string name)
	{
		GameObject go = ActiveObjects().FirstOrDefault(o => o.name == name && o.GetComponent<IPointerClickHandler>() != null);
		if (go == null)
		{
			Console.WriteLine("No active element " + name + " to click");
			return;
		}
		EventSystem.PointerOnUI = true;
		go.GetComponent<IPointerClickHandler>().OnPointerClick(new PointerEventData(EventSystem.current));
		Engine.Frame();
	}

	public static void Slider(string name, float value)
	{
		GameObject go = ActiveObjects().FirstOrDefault(o => o.name == name && o.GetComponent<Slider>() != null);
		if (go == null)
		{
			Console.WriteLine("No active slider " + name);
			return;
		}
		go.GetComponent<Slider>().value = value;
		Engine.Frame();
	}

	/// <summary>
	/// The screen as text: the scene and settings, then each active object in hierarchy order.
	/// </summary>
	public static string Show()
	{
		StringBuilder text = new StringBuilder();
		text.AppendLine("Scene " + Application.loadedLevelName + ", volume " + F(AudioListener.volume) + ", quality " + QualitySettings.names[QualitySettings.GetQualityLevel()]);
		foreach (GameObject go in ActiveObjects())
		{
			int depth = 0;
			for (Transform t = go.transform.parent; t != null; t = t.parent)
			{
				depth++;
			}
			text.Append(new string(' ', depth * 2)).Append(go.name).Append(' ').Append(go.transform.position);
			if (Quaternion.Angle(go.transform.rotation, Quaternion.identity) > 0.01f)
			{
				text.Append(" facing ").Append(go.transform.rotation * Vector3.forward);
			}
			foreach (Component c in go.GetComponents<Component>())
			{
				string shown = Describe(c);
				if (shown != null)
				{
					text.Append(" | ").Append(shown);
				}
			}
			text.AppendLine();
		}
		return text.ToString();
	}

	static string Describe(Component c)
	{
		switch (c)
		{
			case Text t: return "Text \"" + t.text + "\" " + t.color;
			case Slider s: return "Slider " + F(s.value) + " of " + F(s.maxValue);
			case Image i: return "Image " + (i.enabled ? "on" : "off");
			case MeshFilter m: return "Mesh " + (m.sharedMesh == null ? 0 : m.sharedMesh.triangles.Length / 3) + " triangles";
			case ParticleSystem p: return "Particles " + (p.isPlaying ? "playing" : "stopped");
			case AudioSource a: return "AudioSource volume " + F(a.volume) + (a.mute ? " muted" : "") + (a.isPlaying ? " playing" : "");
			case Animator a: return "Animator " + a.StateSummary;
			case Unit u: return Entity(u) + ", " + u.CurrentState + ", " + u.CurrentActionPoints + " AP";
			case HexEntity e: return Entity(e);
			default: return null;
		}
	}

	static string Entity(HexEntity e)
	{
		return e.GetType().Name + " of " + (e.Owner == null ? "nobody" : e.Owner.Name) + " at " + e.HexIndex + ", " + F(e.CurrentHitPoints) + "/" + F(e.HitPoints) + " HP";
	}

	static string F(float value)
	{
		return value.ToString("0.##", CultureInfo.InvariantCulture);
	}

	public static IEnumerable<GameObject> ActiveObjects()
	{
		return Engine.SceneRoots().SelectMany(root => Tree(root.transform)).Where(go => go.activeInHierarchy);
	}

	static IEnumerable<GameObject> Tree(Transform t)
	{
		yield return t.gameObject;
		for (int i = 0; i < t.childCount; i++)
		{
			foreach (GameObject go in Tree(t.GetChild(i)))
			{
				yield return go;
			}
		}
	}
}
