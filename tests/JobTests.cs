/*
 * Each test starts a scene through Play, feeds input through Host as keys, button calls, clicks,
 * slider values and waits, and then checks the objects, texts and game state the scene shows. Most
 * game tests start from Play.Scene("Game") or Play.Warrior and move turns on with
 * Play.FinishRound. The order of inputs and waits matters, because a check only holds after enough
 * frames have run for the scripts to react. The last test covers the coroutine, dispatcher and
 * parallel helpers, and uses the Routine, Parent and Child iterators at the end of the class to
 * record which thread each step ran on.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// One test for each job of the game, driven through the host program as a user plays it.
/// </summary>
public class JobTests
{
	/// <summary>
	/// Shorthand for an RSIndex from its R and S parts, used where a test names fixed fields.
	/// </summary>
	static RSIndex I(int r, int s) { return new RSIndex(r, s); }

	[Fact]
	public void IntroShowsTheStreamingAndMovesOnToTheMenu()
	{
		Play.Scene("Intro");
		// After 1.2 s the streaming is partway done: the text must show a two-digit percentage
		// from 10 to 99 followed by a rate. A key press at this point must not yet leave the
		// intro.
		Host.Wait(1.2f);
		Assert.Matches(new Regex(@"^[1-9]\d%  \d+ KB/s$"), Play.Text("ProgressText"));
		Host.Key(KeyCode.Space);
		Assert.Equal("Intro", Application.loadedLevelName);

		// Two more seconds reach 100 % at 167 KB/s and give the logo its FadeOut trigger. Only
		// after that does Space load the main menu.
		Host.Wait(2f);
		Assert.Equal("100%  167 KB/s", Play.Text("ProgressText"));
		Assert.Contains("trigger FadeOut", Play.Find("Logo").GetComponent<Animator>().StateSummary);
		Host.Key(KeyCode.Space);
		Assert.Equal("Mainmenu", Application.loadedLevelName);
	}

	[Fact]
	public void MainMenuOpensOnePanelAtATimeAndStartsOrQuits()
	{
		Play.Scene("Mainmenu");
		// No panel is open at first. Opening the tutorial afterwards must close the team panel, so
		// only one panel shows at a time.
		Assert.False(Play.Shown("TeamPanel") || Play.Shown("OptionsPanel") || Play.Shown("TutorialPanel"));
		Host.Button("OnClickShowTeam");
		Assert.True(Play.Shown("TeamPanel"));
		Host.Button("OnClickShowTutorial");
		Assert.False(Play.Shown("TeamPanel"));
		Assert.True(Play.Shown("TutorialPanel"));
		// The developer page is opened through an external script call that is written to the
		// console, and Play.Output captures that text.
		Assert.Contains("ExternalEval: window.open('http://blog.studio.example/','Devblog')", Play.Output(() => Host.Button("OnClickDeveloperPage")));
		Host.Button("OnClickShowQuitGame");
		Assert.True(Engine.QuitRequested);

		// Quitting only sets a flag on the engine, so the menu is loaded again before the start
		// button is checked to load the Game scene.
		Play.Scene("Mainmenu");
		Host.Button("OnClickStartGame");
		Assert.Equal("Game", Application.loadedLevelName);
	}

	[Fact]
	public void OptionsSetTheVolumeAndCycleTheQuality()
	{
		Play.Scene("Mainmenu");
		Host.Button("OnClickShowOptions");
		// The slider value goes straight to the listener volume. Quality starts at Low and each
		// press moves one level up, wrapping from High back to Low. The label and the engine's
		// current level must agree after every step.
		Host.Slider("AudioSlider", 0.3f);
		Assert.Equal(0.3f, AudioListener.volume);
		Assert.Equal("Low", Play.Text("QualityText"));
		foreach (string level in new[] { "Medium", "High", "Low" })
		{
			Host.Button("OnChangeQuality");
			Assert.Equal(level, Play.Text("QualityText"));
			Assert.Equal(level, QualitySettings.names[QualitySettings.GetQualityLevel()]);
		}
	}

	[Fact]
	public void TutorialTurnsThePages()
	{
		Play.Scene("Mainmenu");
		// The five parts are checked in this order: the three pages, then the Next and Previous
		// buttons. Page 1 hides Previous, page 3 hides Next, and going back from page 3 shows page
		// 2.
		string[] parts = { "Page1", "Page2", "Page3", "NextButton", "PreviousButton" };
		Host.Button("OnClickShowTutorial");
		Assert.Equal(new[] { true, false, false, true, false }, parts.Select(Play.Shown));
		Host.Button("OnClickNext");
		Assert.Equal(new[] { false, true, false, true, true }, parts.Select(Play.Shown));
		Host.Button("OnClickNext");
		Assert.Equal(new[] { false, false, true, false, true }, parts.Select(Play.Shown));
		Host.Button("OnClickPrevious");
		Assert.True(Play.Shown("Page2"));
	}

	[Fact]
	public void MusicFadesInCrossfadesInCombatAndSurvivesTheSceneLoad()
	{
		Play.Scene("Mainmenu");
		AudioSource normal = Play.Find("NormalMusic").GetComponent<AudioSource>();
		AudioSource combat = Play.Find("CombatMusic").GetComponent<AudioSource>();
		// The normal music fades in: between 0.3 and 0.7 after 0.5 s, and full after 1.5 s. The
		// combat music stays muted meanwhile.
		Host.Wait(0.5f);
		Assert.InRange(normal.volume, 0.3f, 0.7f);
		Host.Wait(1f);
		Assert.Equal(1f, normal.volume);
		Assert.True(combat.mute);

		Host.Button("OnClickStartGame");
		Host.Wait(0.1f);
		// The same music object must still exist and play after the Game scene loads. The bool
		// check also catches a destroyed object.
		Assert.True(normal && normal.isPlaying);
		// A wave is called and a round passed so that enemies exist. Finishing the next round
		// hands the turn to the AI, during which the combat music must be audible and the normal
		// music lowered.
		Host.Button("OnClickNextWave");
		Play.FinishRound();
		Host.Button("OnClickFinishRound");
		Host.Wait(0.5f);
		Assert.True(RoundManager.Instance.CurrentPlayer.IsAI);
		Assert.True(combat.volume > 0f && !combat.mute && normal.volume < 1f);
		// Once the human's turn is back, 1.1 s is enough for the normal music to return to full
		// and the combat music to be muted again.
		Play.Until(() => !RoundManager.Instance.CurrentPlayer.IsAI);
		Host.Wait(1.1f);
		Assert.Equal(1f, normal.volume);
		Assert.True(combat.mute);
	}

	[Fact]
	public void GameStartsWithTheBarnOnTheGrid()
	{
		Play.Scene("Game");
		Barn barn = Play.Human.MyBarn;
		RSIndex cell = barn.HexIndex.ToArrayIndex();
		// The barn's array index lies within 5..8 on both axes, and some fixed fields of the scene
		// are blocked.
		Assert.InRange(cell.R, 5, 8);
		Assert.InRange(cell.S, 5, 8);
		Assert.True(HexMap.Instance.GetField(I(1, 2)).Block);
		Assert.True(HexMap.Instance.GetField(I(6, 12)).Block && HexMap.Instance.GetField(I(7, 12)).Block);
		// The barn covers its field and the ring around it, so every neighbour visited from
		// MidRight on must hold the barn itself.
		for (RSNeighbor n = RSNeighbor.MidRight; (int)n < 6; n++)
		{
			Assert.Same(barn, HexMap.Instance.GetField(barn.HexIndex.GetNeighbor(n)).Entity);
		}
		// The barn stands at its field's world position, the camera starts centred on it, and its
		// info panel floats 6 units above it with a full slider of 20 hit points.
		Assert.Equal(Play.Field(barn.HexIndex), barn.transform.position);
		Assert.Equal(barn.transform.position, CameraBehaviour.Instance.transform.position);
		Assert.Equal(barn.transform.position + Vector3.up * 6f, Play.Find("BarnInfo").transform.position);
		Assert.Equal(20f, Play.Find("BarnHitPoints").GetComponent<Slider>().value);
		Transform overlay = Play.Find("OverlayPlane").transform;
		// The overlay's x scale is compared to three decimals, and its texture must repeat 8 times
		// across.
		Assert.Equal(6.4f, overlay.localScale.x, 3);
		Assert.Equal(8f, overlay.GetComponent<MeshRenderer>().sharedMaterial.GetTextureScale("_MainTex").x);
	}

	[Fact]
	public void PointingHoversAndClickingSelectsUnitsAndTheBarn()
	{
		Unit warrior = Play.Warrior();
		// A left click on an empty field moves the hover marker there and opens no unit panel.
		Play.Click(I(1, 5));
		Assert.Equal(Play.Field(I(1, 5)), Play.Find("HexHover").transform.position);
		Assert.False(Play.Shown("UnitPanel"));

		// Selecting the warrior fills the unit panel with attack 3, defense 10, range 1 and 10 hit
		// points, and turns on the selection highlight.
		Play.Click(warrior.HexIndex);
		Assert.Same(warrior, HexMap.Instance.SelectedUnit);
		Assert.Equal(new[] { "3", "10", "1" }, new[] { "Attack", "Defense", "Range" }.Select(Play.Text));
		Assert.Equal(10f, Play.Find("UnitHitPoints").GetComponent<Slider>().value);
		Assert.True(Play.Find("SelectionHighlight").GetComponent<Image>().enabled);
		// The move highlight may take up to 2 s to appear. Its index count must be a non-zero
		// multiple of 12, that is, whole groups of four triangles.
		Play.Until(() => Play.Shown("MoveHighlight"), 2f);
		Mesh mesh = Play.Find("MoveHighlight").GetComponent<MeshFilter>().sharedMesh;
		Assert.True(mesh.triangles.Length > 0 && mesh.triangles.Length % 12 == 0);

		// Clicking the barn switches to the production panel. A click on an empty field then
		// closes both panels.
		Play.Click(Play.Human.MyBarn.HexIndex);
		Assert.True(Play.Shown("ProductionPanel"));
		Play.Click(I(1, 5));
		Assert.False(Play.Shown("ProductionPanel") || Play.Shown("UnitPanel"));
	}

	[Fact]
	public void TheBarnProducesAUnitThatWalksOut()
	{
		Play.Scene("Game");
		Barn barn = Play.Human.MyBarn;
		Play.Click(barn.HexIndex);
		// Each entry of the production panel gives a unit's name and two numbers: 6 and 2 for the
		// warrior, 9 and 3 for the catapult.
		Assert.Equal(new[] { "Warrior", "6", "2", "Catapult", "9", "3" }, Play.Find("ProductionPanel").transform.GetComponentsInChildren<Text>().Select(t => t.text));
		Host.Pick("ProduceWarrior");
		Assert.True(Play.Shown("Active"));
		// After one round the barn shows 1 round left and progress 0.5, which is half of a
		// two-round build.
		Play.FinishRound();
		Play.Click(barn.HexIndex);
		Assert.Equal("1", Play.Text("Rounds"));
		Assert.Equal(0.5f, Play.Find("Progress").GetComponent<Slider>().value);

		// The second round ends the production. The warrior appears at the barn's first waypoint
		// while the fence door is open, then walks until it is idle and the door is closed,
		// stopping two fields from the barn's centre and registered on its field.
		Play.FinishRound();
		Unit warrior = Assert.Single(Play.Human.MyUnits);
		Assert.Equal(barn.Waypoint.GetChild(0).position, warrior.transform.position);
		Assert.Contains("state Open", barn.FenceDoor.StateSummary);
		Play.Until(() => warrior.CurrentState == Unit.State.Idle && !barn.FenceDoor.StateSummary.Contains("Open"));
		Assert.Equal(Play.Field(warrior.HexIndex), warrior.transform.position);
		Assert.Equal(2, RSIndex.Distance(barn.HexIndex, warrior.HexIndex));
		Assert.Same(warrior, HexMap.Instance.GetField(warrior.HexIndex).Entity);
	}

	[Fact]
	public void TheTurnStepsThroughItsStatesAndTheRoundsCount()
	{
		Unit warrior = Play.Warrior();
		// A turn begins in Production, where the production element is shown. Choosing something
		// to build moves the turn to Units.
		Assert.Equal(ActionState.Production, Play.Human.MyState);
		Assert.True(Play.Shown("ProductionElement"));
		Host.Pick("ProductionElement");
		Assert.True(Play.Shown("ProductionPanel"));
		Host.Pick("ProduceCatapult");
		Assert.Equal(ActionState.Units, Play.Human.MyState);
		Assert.True(Play.Shown("UnitsElement") && !Play.Shown("ProductionElement"));
		// The camera is moved away first, so the check below proves that picking the units element
		// centres the camera on the selected warrior.
		CameraBehaviour.Instance.transform.position = Vector3.zero;
		Host.Pick("UnitsElement");
		Assert.Same(warrior, HexMap.Instance.SelectedUnit);
		Assert.Equal(warrior.transform.position, CameraBehaviour.Instance.transform.position);

		// X skips the only unit, so within 0.1 s the turn is waiting for the finish button. The
		// wave label counts down the rounds to the next wave, 1 here, and starts again at 4 once a
		// wave arrives.
		Host.Key(KeyCode.X);
		Play.Until(() => Play.Human.MyState == ActionState.Waiting, 0.1f);
		Assert.True(Play.Shown("FinishRoundButton"));
		Assert.Equal(new[] { "Round 2", "1" }, new[] { "RoundLabel", "WaveLabel" }.Select(Play.Text));
		Play.FinishRound();
		Assert.Equal(new[] { "Round 3", "4" }, new[] { "RoundLabel", "WaveLabel" }.Select(Play.Text));
	}

	[Fact]
	public void ARightClickWalksTheShortestWayAndXSkipsTheTurn()
	{
		Unit warrior = Play.Warrior();
		RSIndex start = warrior.HexIndex;
		// The goal lies two steps along the first direction. A right click (button 1) with the
		// warrior selected walks it there, spends all its action points and moves its entity from
		// the start field to the goal.
		RSIndex goal = start + RSIndex.Directions[0] * 2;
		Play.Click(start);
		Play.Click(goal, 1);
		Play.Until(() => warrior.transform.position == Play.Field(goal));
		Assert.Equal(goal, warrior.HexIndex);
		Assert.Equal(0, warrior.CurrentActionPoints);
		Assert.Null(HexMap.Instance.GetField(start).Entity);
		Assert.Same(warrior, HexMap.Instance.GetField(goal).Entity);

		// In the next round the warrior can act again, and it is not done until X marks it as
		// skipping.
		Play.FinishRound();
		Play.Click(goal);
		Assert.False(warrior.IsDone);
		Host.Key(KeyCode.X);
		Assert.True(warrior.SkipTurn && warrior.IsDone);
	}

	[Fact]
	public void AnAttackCostsTheTargetTheAttackersStrengthAndKills()
	{
		Unit warrior = Play.Warrior();
		// An enemy archer stands two fields away. The warrior steps next to it, within range 1,
		// and strikes for 3, taking the archer from 5 to 2 hit points.
		Unit archer = Play.UnitAt(Play.Enemy, Play.Archer, warrior.HexIndex + RSIndex.Directions[0] * 2);
		Play.Click(warrior.HexIndex);
		Play.Click(archer.HexIndex, 1);
		Play.Until(() => archer.CurrentHitPoints < 5f);
		Assert.Equal(2f, archer.CurrentHitPoints);
		Assert.Equal(1, RSIndex.Distance(warrior.HexIndex, archer.HexIndex));
		Assert.Contains("trigger tAttack", warrior.GetComponent<Animator>().StateSummary);
		// The bubble shows the change with one decimal, -3.0, in red, and it is gone 1.6 s after
		// the archer's hit animation starts.
		Text bubble = Play.Find("HitPoint(Clone)").transform.GetComponentsInChildren<Text>()[0];
		Assert.Equal("-3.0", bubble.text);
		Assert.Equal(Color.red.ToString(), bubble.color.ToString());
		Play.Until(() => archer.GetComponent<Animator>().StateSummary.Contains("tHit"), 1f);
		Host.Wait(1.6f);
		Assert.False(Play.Shown("HitPoint(Clone)"));

		// A second attack order in the same turn must not strike again.
		Play.Click(archer.HexIndex, 1);
		Host.Wait(3f);
		Assert.Equal(2f, archer.CurrentHitPoints);
		// The archer heals by 0.5 and shoots back.
		Play.FinishRound();
		// The archer strikes back for 2, taking the warrior from 10 to 8. After its 0.5 heal the
		// archer has 2.5, so the warrior's next strike of 3 kills it, removing it from its owner's
		// units and from its field.
		Play.Until(() => warrior.CurrentHitPoints < 10f);
		Assert.Equal(8f, warrior.CurrentHitPoints);
		Play.Click(warrior.HexIndex);
		Play.Click(archer.HexIndex, 1);
		Play.Until(() => archer == null);
		Assert.DoesNotContain(archer, Play.Enemy.MyUnits);
		Assert.Null(HexMap.Instance.GetField(warrior.HexIndex + RSIndex.Directions[0]).Entity);
	}

	[Fact]
	public void WavesComeFromTheEdgeAndHeadForThePlayer()
	{
		Play.Scene("Game");
		// The label counts 3, then 2. Calling the wave brings it forward, so the finished round
		// spawns two enemies and the count starts again at 4.
		Assert.Equal("3", Play.Text("WaveLabel"));
		Play.FinishRound();
		Assert.Equal("2", Play.Text("WaveLabel"));
		Host.Button("OnClickNextWave");
		Play.FinishRound();
		Assert.Equal(2, Play.Enemy.MyUnits.Count);
		Assert.Equal("4", Play.Text("WaveLabel"));
		Barn barn = Play.Human.MyBarn;
		// Every enemy's distance to the barn is measured before one more round, and each must be
		// strictly smaller after it.
		int[] before = Play.Enemy.MyUnits.Select(u => RSIndex.Distance(u.HexIndex, barn.HexIndex)).ToArray();
		Play.FinishRound();
		Assert.True(Play.Enemy.MyUnits.Select(u => RSIndex.Distance(u.HexIndex, barn.HexIndex)).Zip(before, (now, then) => now < then).All(closer => closer));

		Unit wolf = Play.Enemy.MyUnits[0];
		// A wolf at full 6 that loses 2 regains 0.5 over a round: 6 − 2 + 0.5 = 4.5.
		wolf.ChangeHitPoints(-2f);
		Play.FinishRound();
		Assert.Equal(4.5f, wolf.CurrentHitPoints);
	}

	[Fact]
	public void GameOverWhenTheBarnFalls()
	{
		Play.Scene("Game");
		// Losing all 20 hit points and finishing the round shows the game-over screen fading in.
		// After that, finishing no longer advances the round count. Restart reloads Game with a
		// barn at 20, and losing again and leaving returns to the main menu.
		Play.Human.MyBarn.ChangeHitPoints(-20f);
		Play.FinishRound();
		Assert.True(Play.Shown("GameOver"));
		Assert.Contains("state GameOverFadeIn", Play.Find("GameOver").GetComponent<Animator>().StateSummary);
		int round = RoundManager.Instance.RoundCount;
		Host.Button("OnClickFinishRound");
		Host.Wait(2f);
		Assert.Equal(round, RoundManager.Instance.RoundCount);
		Host.Button("OnClickRestart");
		Host.Wait(0.1f);
		Assert.Equal("Game", Application.loadedLevelName);
		Assert.False(Play.Shown("GameOver"));
		Assert.Equal(20f, Play.Human.MyBarn.CurrentHitPoints);
		Play.Human.MyBarn.ChangeHitPoints(-20f);
		Play.FinishRound();
		Host.Button("OnClickLeave");
		Assert.Equal("Mainmenu", Application.loadedLevelName);
	}

	[Fact]
	public void EscapeShowsAndHidesTheGameMenu()
	{
		Play.Scene("Game");
		// Escape toggles the game menu, Resume also closes it, and Surrender returns to the main
		// menu.
		Host.Key(KeyCode.Escape);
		Assert.True(Play.Shown("GameMenu"));
		Host.Key(KeyCode.Escape);
		Assert.False(Play.Shown("GameMenu"));
		Host.Key(KeyCode.Escape);
		Host.Button("OnClickResume");
		Assert.False(Play.Shown("GameMenu"));
		Host.Key(KeyCode.Escape);
		Host.Button("OnClickSurrender");
		Assert.Equal("Mainmenu", Application.loadedLevelName);
	}

	[Fact]
	public void SceneEffectsTurnWiggleAndFaceTheirTarget()
	{
		Play.Scene("Mainmenu");
		Transform windmill = Play.Find("Windmill").transform;
		Transform cloud = Play.Find("Cloud").transform;
		Vector3 home = cloud.position;
		Quaternion start = windmill.rotation;
		// Over 20 steps of 0.1 s, the windmill must turn 90 degrees in total, within 1 degree. The
		// cloud must pass through more than 10 distinct positions while staying within 1.5 units
		// of where it started.
		Vector3[] path = Enumerable.Range(0, 20).Select(i => { Host.Wait(0.1f); return cloud.position; }).ToArray();
		Assert.Equal(90f, Quaternion.Angle(start, windmill.rotation), 1);
		Assert.True(path.Distinct().Count() > 10);
		Assert.All(path, p => Assert.True((p - home).magnitude < 1.5f));

		Play.Scene("Game");
		// A 1-point hit on the barn spawns a bubble. Its first child must face the main camera:
		// the dot product of its forward axis with the direction to the camera must exceed 0.999.
		Play.Human.MyBarn.ChangeHitPoints(-1f);
		Host.Wait(0.1f);
		Transform value = Play.Find("HitPoint(Clone)").transform.GetChild(0);
		Vector3 toCamera = (Camera.main.transform.position - value.position).normalized;
		Assert.True(Vector3.Dot(value.rotation * Vector3.forward, toCamera) > 0.999f);
	}

	[Fact]
	public void ThreadingHelpersMoveWorkBetweenAWorkerAndTheMainThread()
	{
		Play.Scene("Intro");
		int main = Thread.CurrentThread.ManagedThreadId;
		// Routine records its thread at three points: at its start, after switching to the main
		// thread, and after switching back to a worker. Only the middle entry may equal the test's
		// thread.
		int[] threads = new int[3];
		CoroutineThreading.Instance.StartRoutine(Routine(threads));
		Play.Until(() => threads[2] != 0, 2f);
		Assert.NotEqual(main, threads[0]);
		Assert.Equal(main, threads[1]);
		Assert.NotEqual(main, threads[2]);
		List<string> steps = new List<string>();
		// A nested iterator runs to its end before the parent resumes, so "child" is recorded
		// before "parent".
		CoroutineThreading.Instance.StartRoutine(Parent(steps));
		Play.Until(() => steps.Count == 2, 2f);
		Assert.Equal(new[] { "child", "parent" }, steps);

		int dispatched = 0;
		// A dispatch from a background thread runs its callback on the main thread. The test waits
		// for the worker to end and then compares the recorded thread.
		Thread worker = new Thread(() => UnityDispatcher.Instance.Dispatch(() => dispatched = Thread.CurrentThread.ManagedThreadId));
		UnityDispatcher dispatcher = UnityDispatcher.Instance;
		worker.IsBackground = true;
		worker.Start();
		Play.Until(() => !worker.IsAlive, 2f);
		Assert.Equal(main, dispatched);

		int[] counts = new int[50];
		// Every index from 3 up to but not including 45 must be visited exactly once, and the rest
		// must stay 0. Interlocked keeps the counts right if iterations run on several threads.
		UnityParallel.For(3, 45, i => Interlocked.Increment(ref counts[i]));
		Assert.Equal(Enumerable.Range(0, 50).Select(i => i >= 3 && i < 45 ? 1 : 0), counts);
	}

	/// <summary>
	/// Its first step is expected to run off the main thread. UnityCoroutine.Now moves the rest
	/// onto the main thread, and ThreadCoroutine.Now moves it back to a worker.
	/// </summary>
	static System.Collections.IEnumerator Routine(int[] threads)
	{
		threads[0] = Thread.CurrentThread.ManagedThreadId;
		yield return UnityCoroutine.Now;
		threads[1] = Thread.CurrentThread.ManagedThreadId;
		yield return ThreadCoroutine.Now;
		threads[2] = Thread.CurrentThread.ManagedThreadId;
	}

	static System.Collections.IEnumerator Parent(List<string> steps)
	{
		// After the switch to the main thread, the child iterator is yielded directly and must
		// run, including its own move to a worker, before the parent's last step.
		yield return UnityCoroutine.Now;
		yield return Child(steps);
		steps.Add("parent");
	}

	static System.Collections.IEnumerator Child(List<string> steps)
	{
		yield return ThreadCoroutine.Now;
		steps.Add("child");
	}
}
