using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Drives the game through the host program as a user would, and reads what the scene shows.
/// </summary>
static class Play
{
	/// <summary>
	/// Each test starts the player afresh, which drops the CoroutineThreading object that a worker
	/// of an earlier test may still wait on; more pool threads keep such waits from starving the
	/// next test's workers.
	/// </summary>
	static Play()
	{
		System.Threading.ThreadPool.SetMinThreads(64, 64);
	}

	public static void Scene(string name)
	{
		Host.Start(1);
		if (name != "Intro")
		{
			Application.LoadLevel(name);
			// The load happens at the end of a frame; the scene's Start and Update run after it.
			Host.Wait(0.1f);
		}
	}

	public static GameObject Find(string name) { return Host.ActiveObjects().FirstOrDefault(go => go.name == name); }
	public static bool Shown(string name) { return Find(name) != null; }
	public static string Text(string name) { return Find(name).GetComponent<Text>().text; }

	public static Player Human { get { return RoundManager.Instance.Players[0]; } }
	public static Player Enemy { get { return RoundManager.Instance.Players[1]; } }

	/// <summary>
	/// Runs frames until the condition holds, failing after that much game time.
	/// </summary>
	public static void Until(Func<bool> condition, float seconds = 10f)
	{
		for (int i = 0; i < seconds / Engine.DeltaTime && !condition(); i++)
		{
			Engine.Frame();
		}
		Assert.True(condition());
	}

	public static void FinishRound()
	{
		Host.Button("OnClickFinishRound");
		Until(() => !Enemy.IsRunning && Human.MyState != ActionState.Finish);
	}

	/// <summary>
	/// A game in which the barn has produced a warrior that stands on its field.
	/// </summary>
	public static Unit Warrior()
	{
		Scene("Game");
		Click(Human.MyBarn.HexIndex);
		Host.Pick("ProduceWarrior");
		FinishRound();
		FinishRound();
		Unit warrior = Human.MyUnits[0];
		Until(() => warrior.CurrentState == Unit.State.Idle && warrior.transform.position == Field(warrior.HexIndex));
		return warrior;
	}

	/// <summary>
	/// A unit of the model on the field, placed for its owner as the enemy Player places a wave's.
	/// </summary>
	public static Unit UnitAt(Player owner, Unit model, RSIndex index)
	{
		Unit unit = (Unit)UnityEngine.Object.Instantiate(model, Field(index), Quaternion.identity);
		unit.transform.parent = HexMap.Instance.transform;
		unit.Owner = owner;
		owner.AddUnit(unit);
		unit.WalkTo(index, true);
		return unit;
	}

	/// <summary>
	/// A catapult of the player's on the field, with its action points for the turn.
	/// </summary>
	public static Unit CatapultAt(RSIndex index)
	{
		Unit model = BarnProduction.Instance.transform.GetComponentsInChildren<ProductionListElement>(true)[1].ReferenceUnit;
		Unit catapult = UnitAt(Human, model, index);
		Host.Wait(0.1f);
		catapult.BeginTurn();
		return catapult;
	}

	public static Unit Wolf { get { return Enemy.Waves.Waves[1].Enemys[0].Model; } }
	public static Unit Archer { get { return Enemy.Waves.Waves[1].Enemys[1].Model; } }

	public static void Click(RSIndex index, int button = 0) { Host.Click(index.R, index.S, button); }
	public static Vector3 Field(RSIndex index) { return CivMath._2DTo3D(HexMap.Instance.SamplePosition(index)); }

	public static string Output(Action action)
	{
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(console);
		}
		return output.ToString();
	}
}
