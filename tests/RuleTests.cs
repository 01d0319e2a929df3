/*
 * Checks the single rules that the game tests rely on: the search for undone units, the turn's
 * waiting states, production rounds, reach, hit-point bounds and bubbles, enemy targeting, wave
 * placement and growth, the trajectory maths, and the coroutine and dispatcher helpers. Several
 * tests call game methods directly instead of clicking, to reach exact branches. Bubbles counts
 * the hit-point bubbles active in the scene.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The rules, branches and error paths that the jobs rest on.
/// </summary>
public class RuleTests
{
	static RSIndex I(int r, int s) { return new RSIndex(r, s); }

	static int Bubbles() { return Host.ActiveObjects().Count(go => go.name == "HitPoint(Clone)"); }

	[Fact]
	public void IntroLeavesWhenTheLogoFinishesWithoutAKey()
	{
		Play.Scene("Intro");
		// Without any key, the intro is still shown at 4.9 s and has moved to the main menu by 5.1
		// s.
		Host.Wait(4.9f);
		Assert.Equal("Intro", Application.loadedLevelName);
		Host.Wait(0.2f);
		Assert.Equal("Mainmenu", Application.loadedLevelName);
	}

	[Fact]
	public void FindUndoneUnitStartsAtTheKnownUnitAndWrapsAround()
	{
		Host.Start(1);
		Player player = new GameObject("Player").AddComponent<Player>();
		Unit[] units = Enumerable.Range(0, 3).Select(i => new GameObject("Unit" + i).AddComponent<Unit>()).ToArray();
		Array.ForEach(units, player.AddUnit);
		// Unit 0 has no action points and unit 2 skips, so unit 1 is the only undone unit.
		// Starting from unit 2 the search wraps past 0 to 1. Starting from 1 it keeps 1, and null
		// starts from the beginning.
		units[0].CurrentActionPoints = 0;
		units[2].SkipTurn = true;

		Unit found = units[2];
		Assert.True(player.FindUndoneUnit(ref found));
		Assert.Same(units[1], found);
		Assert.True(player.FindUndoneUnit(ref found));
		Assert.Same(units[1], found);
		found = null;
		Assert.True(player.FindUndoneUnit(ref found));
		Assert.Same(units[1], found);

		// With no undone unit left, the search returns false and clears the reference.
		units[1].CurrentActionPoints = 0;
		found = units[1];
		Assert.False(player.FindUndoneUnit(ref found));
		Assert.Null(found);
	}

	[Fact]
	public void TheTurnWaitsInEachStateUntilItsWorkIsDone()
	{
		Unit warrior = Play.Warrior();
		// Half a second alone does not leave Production. The barn needs an order, the Units state
		// ends only when the warrior has no action points, and Waiting lasts until Done, which
		// ends the round.
		Host.Wait(0.5f);
		Assert.Equal(ActionState.Production, Play.Human.MyState);
		Play.Human.MyBarn.StartProduction(Play.Wolf);
		Host.Wait(0.1f);
		Assert.Equal(ActionState.Units, Play.Human.MyState);
		warrior.CurrentActionPoints = 0;
		Host.Wait(0.5f);
		Assert.Equal(ActionState.Waiting, Play.Human.MyState);
		Assert.True(Play.Human.IsRunning && !Play.Human.IsFinish);
		int round = RoundManager.Instance.RoundCount;
		Play.Human.Done();
		Host.Wait(0.1f);
		Assert.Equal(round + 1, RoundManager.Instance.RoundCount);
	}

	[Fact]
	public void BarnRoundsRoundUpAndAFinishedUnitDropsTheOvershoot()
	{
		Play.Scene("Game");
		Barn barn = Play.Human.MyBarn;
		// The results fit dividing by 3 and rounding up: 4 gives 1.33, so 2, and 8 gives 2.67, so
		// 3.
		Assert.Equal(new[] { 0, 1, 1, 2, 3 }, new[] { 0, 1, 3, 4, 8 }.Select(barn.GetRemainingRounds));
		// Without an order the barn's turn makes no unit, and the barn is not done.
		barn.BeginTurn();
		Assert.Empty(Play.Human.MyUnits);
		Assert.False(barn.IsDone);

		// An order makes the barn done for this turn. Two turns later the production is at 0 and
		// exactly one unit exists. A further turn adds no second unit.
		barn.StartProduction(Play.Wolf);
		Assert.True(barn.IsDone);
		barn.BeginTurn();
		Assert.Equal(1, barn.RemainingProduction);
		barn.BeginTurn();
		Assert.Equal(0, barn.RemainingProduction);
		Assert.Single(Play.Human.MyUnits);
		Assert.False(barn.IsDone);
		barn.BeginTurn();
		Assert.Single(Play.Human.MyUnits);
	}

	[Fact]
	public void AUnitReachesALargeTargetAtItsEdgeAndIsDoneWhenIdleAndSpent()
	{
		Play.Scene("Game");
		Barn barn = Play.Human.MyBarn;
		// The near wolf stands two fields from the barn's centre, which is next to the barn's
		// outer ring, so the barn is in its range of 1. The far wolf, three fields away, is not in
		// range, and neither wolf is in range of the other.
		Unit near = Play.UnitAt(Play.Enemy, Play.Wolf, barn.HexIndex + RSIndex.Directions[0] * 2);
		Unit far = Play.UnitAt(Play.Enemy, Play.Wolf, barn.HexIndex + RSIndex.Directions[3] * 3);
		Host.Wait(0.1f);
		Assert.True(near.IsInRange(barn));
		Assert.False(far.IsInRange(barn));
		Assert.False(near.IsInRange(far));

		// A unit is done when it skips or has no action points, but not while it is walking.
		Assert.False(near.IsDone);
		near.SkipTurn = true;
		Assert.True(near.IsDone);
		far.CurrentActionPoints = 0;
		Assert.True(far.IsDone);
		far.SwitchState(Unit.State.Walk);
		Assert.False(far.IsDone);
	}

	[Fact]
	public void HitPointsStayWithinBoundsAndOnlyAChangeShowsABubble()
	{
		Play.Scene("Game");
		Barn barn = Play.Human.MyBarn;
		// Healing past the maximum of 20 is clamped and shows no bubble, since nothing changed. A
		// loss of 25 stops at 0 and shows one bubble, and a further loss at 0 adds none. The
		// result is false while the barn is at 0.
		Assert.True(barn.ChangeHitPoints(5f));
		Assert.Equal(20f, barn.CurrentHitPoints);
		Assert.Equal(0, Bubbles());

		Assert.False(barn.ChangeHitPoints(-25f));
		Assert.Equal(0f, barn.CurrentHitPoints);
		Assert.Equal(1, Bubbles());
		Assert.False(barn.ChangeHitPoints(-1f));
		Assert.Equal(1, Bubbles());

		// A heal of 3 shows a green 3.0 at the barn's height above its position.
		Assert.True(barn.ChangeHitPoints(3f));
		Text text = Host.ActiveObjects().Last(go => go.name == "HitPoint(Clone)").transform.GetComponentsInChildren<Text>()[0];
		Assert.Equal("3.0", text.text);
		Assert.Equal(Color.green.ToString(), text.color.ToString());
		Assert.Equal(barn.transform.position + Vector3.up * barn.Height, text.transform.parent.position);
	}

	[Fact]
	public void TheEnemyTargetsTheNearestInRangeElseTheBarn()
	{
		Unit warrior = Play.Warrior();
		Barn barn = Play.Human.MyBarn;
		RSIndex origin = warrior.HexIndex + RSIndex.Directions[1] * 2;
		// From two steps away the warrior is found with range 2 but not with range 1, and the barn
		// is found from next to it.
		Assert.Same(warrior, Play.Human.FindEntityInRange(origin, 2));
		Assert.Null(Play.Human.FindEntityInRange(origin, 1));
		Assert.Same(barn, Play.Human.FindEntityInRange(barn.HexIndex + RSIndex.Directions[4], 3));
		// The point halfway between barn and warrior uses integer division, which truncates, e.g.
		// a sum of 19 gives 9. The nearer of the two must win, with ties going to the warrior.
		RSIndex between = I(barn.HexIndex.R + warrior.HexIndex.R, barn.HexIndex.S + warrior.HexIndex.S);
		between = I(between.R / 2, between.S / 2);
		Assert.Same(RSIndex.Distance(between, warrior.HexIndex) <= RSIndex.Distance(between, barn.HexIndex) ? (HexEntity)warrior : barn, Play.Human.FindEntityInRange(between, 5));

		// Out of everyone's range a wolf still heads for the barn.
		Unit wolf = Play.UnitAt(Play.Enemy, Play.Wolf, I(barn.HexIndex.R - 4, 15));
		// The wolf starts out of everyone's range, yet after the round it must have moved closer
		// to the barn.
		int distance = RSIndex.Distance(wolf.HexIndex, barn.HexIndex);
		Play.FinishRound();
		Play.Until(() => RSIndex.Distance(wolf.HexIndex, barn.HexIndex) < distance);
	}

	[Fact]
	public void AWaveAppearsOnFreeFieldsAtTheMapEdge()
	{
		Play.Scene("Game");
		HexMap map = HexMap.Instance;
		// Only every fourth field along the edges stays free.
		for (int i = 0; i < map.GridSize; i++)
		{
			// The barn is written into every edge field except positions 1, 5, 9 and so on, which
			// are 1 modulo 4.
			foreach (RSIndex cell in new[] { I(i, map.GridSize - 1), I(map.GridSize - 1, i), I(i, 0), I(0, i) })
			{
				if (i % 4 != 1)
				{
					map.SetHexFieldEntity(cell.FromArrayIndex(), 0, Play.Human.MyBarn);
				}
			}
		}
		// The next wave is called and the enemy's turn begun directly. Its two wolves must stand
		// on free edge fields, on different fields, each registered on its own field.
		Play.Enemy.OnClickNextWave();
		Play.Enemy.BeginTurn();
		Assert.Equal(2, Play.Enemy.MyUnits.Count);
		foreach (Unit wolf in Play.Enemy.MyUnits)
		{
			RSIndex cell = wolf.HexIndex.ToArrayIndex();
			Assert.True(cell.S == map.GridSize - 1 || cell.R == map.GridSize - 1 || cell.S == 0 || cell.R == 0);
			Assert.Equal(1, (cell.S == map.GridSize - 1 || cell.S == 0 ? cell.R : cell.S) % 4);
			Assert.Same(wolf, map.GetField(wolf.HexIndex).Entity);
		}
		Assert.NotEqual(Play.Enemy.MyUnits[0].HexIndex, Play.Enemy.MyUnits[1].HexIndex);
	}

	[Fact]
	public void TheArcEndsAtBothPointsIsFlatBetweenLevelEndsAndIsFlownAtConstantSpeed()
	{
		Vector3 a = new Vector3(0f, 1f, 0f);
		Vector3 b = new Vector3(6f, 1f, 8f);
		Assert.Equal(a, Trajectory.TrajectoryInterpolation(a, b, 0f, 1f));
		Assert.Equal(b, Trajectory.TrajectoryInterpolation(a, b, 1f, 1f));
		// Between two ends at the same height the curve stays at height 1 for t from 0.1 to 0.9.
		// From the origin to a point 4 units up, the height at t 0.5 must be 5.
		Assert.All(Enumerable.Range(1, 9), i => Assert.Equal(1f, Trajectory.TrajectoryInterpolation(a, b, i / 10f, 1f).y, 4));
		Vector3 high = new Vector3(3f, 4f, 0f);
		Assert.Equal(5f, Trajectory.TrajectoryInterpolation(Vector3.zero, high, 0.5f, 1f).y, 4);

		// Each step covers the speed's distance along the curve, rounded up to the next sample.
		Vector3 pos, dir;
		// Along a flat 12-unit line at speed 1, one step reaches x 1.2. The returned t must be fed
		// back, so the next step reaches 2.4.
		float t = Trajectory.TrajectoryStep(Vector3.zero, new Vector3(12f, 0f, 0f), 1f, 0f, out pos, out dir, 1f);
		Assert.Equal(1.2f, pos.x, 4);
		Trajectory.TrajectoryStep(Vector3.zero, new Vector3(12f, 0f, 0f), 1f, t, out pos, out dir, 1f);
		Assert.Equal(2.4f, pos.x, 4);
	}

	[Fact]
	public void TheCatapultsPigFliesOnAnArcAndComesBack()
	{
		Play.Scene("Game");
		RSIndex at = Play.Human.MyBarn.HexIndex + RSIndex.Directions[3] * 3;
		// The catapult stands three fields from the barn and attacks a wolf four fields away,
		// lowering it to 2. During the flight the pig rises more than 1 above its anchor, and at
		// the end it is back on its anchor and parented to it again.
		Unit catapult = Play.CatapultAt(at);
		Unit wolf = Play.UnitAt(Play.Enemy, Play.Wolf, at + RSIndex.Directions[5] * 4);
		Transform pig = catapult.transform.GetComponentsInChildren<Animator>()[1].transform;
		Transform anchor = pig.parent;
		Play.Click(at);
		Play.Click(wolf.HexIndex, 1);
		float highest = 0f;
		Play.Until(() => { highest = Math.Max(highest, pig.position.y); return wolf.CurrentHitPoints < 6f; });
		Assert.Equal(2f, wolf.CurrentHitPoints);
		Assert.True(highest > anchor.position.y + 1f);
		Assert.Contains("trigger tAttack", pig.GetComponent<Animator>().StateSummary);
		Assert.Same(anchor, pig.parent);
		Assert.Equal(anchor.position, pig.position);
	}

	[Fact]
	public void ALargeUnitWalksToAFreeField()
	{
		Play.Scene("Game");
		RSIndex at = Play.Human.MyBarn.HexIndex + RSIndex.Directions[3] * 3;
		// After the size-1 catapult walks two fields, its footprint also covers the goal's
		// neighbour in the first direction.
		Unit catapult = Play.CatapultAt(at);
		RSIndex goal = at + RSIndex.Directions[5] * 2;
		Play.Click(at);
		Play.Click(goal, 1);
		Play.Until(() => catapult.transform.position == Play.Field(goal));
		Assert.Equal(0, catapult.CurrentActionPoints);
		Assert.Same(catapult, HexMap.Instance.GetField(goal + RSIndex.Directions[0]).Entity);
	}

	[Fact]
	public void AfterTheLastWaveTheFirstComesAgainWithMoreUnits()
	{
		Play.Scene("Game");
		// Each called wave adds to the units alive: the first wave brings 2, the second another 2,
		// and the returning first wave 3 instead of 2.
		foreach (int units in new[] { 2, 4, 7 })
		{
			Host.Button("OnClickNextWave");
			Play.FinishRound();
			Assert.Equal(units, Play.Enemy.MyUnits.Count);
		}
	}

	[Fact]
	public void ARoutineIsRefusedWhileItRunsAndStopsWhenAsked()
	{
		Play.Scene("Intro");
		int steps = 0;
		IEnumerator routine = Count(() => steps++);
		// Starting the same iterator twice is refused. Stopping it succeeds once, after which the
		// step count stays fixed and a second stop returns false.
		Assert.True(CoroutineThreading.Instance.StartRoutine(routine));
		Assert.False(CoroutineThreading.Instance.StartRoutine(routine));
		Play.Until(() => steps > 3, 2f);
		Assert.True(CoroutineThreading.Instance.StopRoutine(routine));
		Play.Until(() => !CoroutineThreading.Instance.IsRoutineRunning(routine), 2f);
		int stopped = steps;
		Host.Wait(0.2f);
		Assert.Equal(stopped, steps);
		Assert.False(CoroutineThreading.Instance.StopRoutine(routine));

		bool ran = false;
		// Dispatch on the main thread runs the callback at once.
		UnityDispatcher.Instance.Dispatch(() => ran = true);
		Assert.True(ran);

		// A failing callback releases the waiting worker, which gets the exception.
		Exception failure = null;
		Thread worker = new Thread(() =>
		{
			try { UnityDispatcher.Instance.Dispatch(() => { throw new InvalidOperationException("fails"); }); }
			catch (Exception e) { failure = e; }
		});
		worker.IsBackground = true;
		worker.Start();
		Play.Until(() => !worker.IsAlive, 2f);
		Assert.Equal("fails", failure.Message);

		// A second dispatcher is removed and leaves the first in place.
		UnityDispatcher dispatcher = UnityDispatcher.Instance;
		// The duplicate removes itself on startup, so after a frame the first dispatcher is still
		// the instance.
		new GameObject("Duplicate").AddComponent<UnityDispatcher>();
		Host.Wait(0.1f);
		Assert.True(UnityDispatcher.InstanceExist);
		Assert.Same(dispatcher, UnityDispatcher.Instance);
	}

	/// <summary>
	/// Counts one step per frame without end, so only StopRoutine ends it.
	/// </summary>
	static IEnumerator Count(Action step)
	{
		while (true)
		{
			step();
			yield return null;
		}
	}
}
