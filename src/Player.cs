/*
 * Represents one side of the turn loop, owning a list of units and an optional barn. BeginTurn
 * resets the turn and starts barn and unit turns, UpdateTurn advances it, and IsFinish reports the
 * end. A human player steps MyState forward as the barn and units become done. An AI player counts
 * down to its next wave and spawns it at a random map edge; otherwise it runs a coroutine that
 * walks units toward the first RoundManager player's nearest entity or barn and attacks those in
 * range. EndTurn moves to the next wave and raises hardness after each full cycle.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Player : MonoBehaviour
{
	private List<Unit> m_MyUnits = new List<Unit>();

	public Color Color;
	public string Name;
	public bool IsAI;
	public Barn MyBarn;
	public ActionState MyState;
	public EnemyWave Waves;
	private bool m_IsRunning;
	private bool m_IsFinish;
	/// <summary>
	/// Hit points each unit gains at the start of its turn, through Unit.BeginTurn.
	/// </summary>
	public float m_UnitHeal = 0;
	/// <summary>
	/// Multiplier on enemy counts; set to 1 in Start and raised by m_WaveIncrease each time the
	/// wave list wraps.
	/// </summary>
	private float m_WaveHardness;
	[SerializeField] private float m_WaveIncrease;
	/// <summary>
	/// Rounds until the next wave; set to -1 once a wave spawns, so the countdown stops until
	/// EndTurn loads the next wave's wait.
	/// </summary>
	public int m_WaveWaitRound;
	private int m_WaveIndex;

	private Player m_AIMyEnemy;
	private bool m_RunningAITurn;

	public List<Unit> MyUnits
	{
		get { return m_MyUnits; }
	}

	public bool IsFinish
	{
		get { return m_IsFinish; }
	}

	public bool IsRunning
	{
		get { return m_IsRunning; }
	}

	public void AddUnit(Unit unit)
	{
		m_MyUnits.Add(unit);
	}

	public void RemoveUnit(Unit unit)
	{
		m_MyUnits.Remove(unit);
	}

	public void Done()
	{
		MyState = ActionState.Finish;
	}

	public void OnClickNextWave()
	{
		// A value of 1 makes the next AI BeginTurn count down to 0 and spawn the wave.
		m_WaveWaitRound = 1;
	}

	public virtual void BeginTurn()
	{
		m_IsFinish = false;
		m_IsRunning = true;
		MyState = ActionState.Upgrade;
		if (MyBarn != null) {
			MyBarn.BeginTurn();
		}
		for (int idx = 0; idx < m_MyUnits.Count; idx++) {
			m_MyUnits[idx].BeginTurn();
		}
		if (IsAI)
		{
			if (m_WaveWaitRound > 0)
			{
				m_WaveWaitRound--;
			}
			Debug.Log("Next Wave in " + m_WaveWaitRound);
			if (m_WaveWaitRound == 0 && m_WaveIndex < Waves.Waves.Length)
			{
				int side = UnityEngine.Random.Range(0, 4);
				// A spawning turn is reported finished at once, so the new units do not act until
				// the next turn.
				m_IsFinish = true;
				m_WaveWaitRound = -1;
				EnemyWave.Wave wave = Waves.Waves[m_WaveIndex];
				for (int idx = 0; idx < wave.Enemys.Length; idx++)
				{
					EnemyWave.Enemy enemy = wave.Enemys[idx];
					// The comparison is in float: Count 3 at hardness 1.5 allows jdx 0 to 4, which
					// is five enemies.
					for (int jdx = 0; jdx < enemy.Count * m_WaveHardness; jdx++)
					{
						int hexSize = enemy.Model.HexSize;
						int count = 0;
						RSIndex startPos = new RSIndex();
						do
						{
							switch (side)
							{
							case 0: // up
								// Array coordinates are inset by hexSize from the chosen edge so
								// the footprint fits, then converted with FromArrayIndex.
								startPos.R = UnityEngine.Random.Range(hexSize, SceneSingleton<HexMap>.Instance.GridSize - hexSize);
								startPos.S = (SceneSingleton<HexMap>.Instance.GridSize - 1) - hexSize;
								break;
							case 1: // right
								startPos.R = (SceneSingleton<HexMap>.Instance.GridSize - 1) - hexSize;
								startPos.S = UnityEngine.Random.Range(hexSize, SceneSingleton<HexMap>.Instance.GridSize - hexSize);
								break;
							case 2: // down
								startPos.R = UnityEngine.Random.Range(hexSize, SceneSingleton<HexMap>.Instance.GridSize - hexSize);
								startPos.S = hexSize;
								break;
							case 3: // left
								startPos.R = hexSize;
								startPos.S = UnityEngine.Random.Range(hexSize, SceneSingleton<HexMap>.Instance.GridSize - hexSize);
								break;
							}
							startPos = startPos.FromArrayIndex();
						} while (count++ < 50 && !SceneSingleton<HexMap>.Instance.IsAreaEmpty(startPos, hexSize));

						HexField field = SceneSingleton<HexMap>.Instance.GetField(startPos);
						Vector3 position = CivMath._2DTo3D(field.Position);
						Unit newUnit = CreateNewUnit(enemy.Model, position);
						AddUnit(newUnit);
						// isNew skips clearing cells the unit never held; the unit already has
						// action points because its Awake calls BeginTurn.
						newUnit.WalkTo(startPos, true);
					}
				}
			}
			else {
				// On a turn with no wave, an AI with no units finishes immediately.
				m_IsFinish = m_MyUnits.Count == 0;
			}
		}
	}

	public virtual void UpdateTurn()
	{
		if (IsAI) {
			AITurn();
		}
		else {
			UserTurn();
		}
	}

	public virtual void EndTurn()
	{
		m_IsRunning = false;
		if (IsAI) {
			m_RunningAITurn = false;
			if (m_WaveWaitRound <= 0) {
				Debug.Log("Start Next Wave");
				m_WaveIndex++;
				// Wrapping with 3 waves: index 2 becomes 3, resets to 0, and hardness grows by
				// m_WaveIncrease.
				if (m_WaveIndex >= Waves.Waves.Length) {
					m_WaveIndex = 0;
					m_WaveHardness += m_WaveIncrease;
				}
				EnemyWave.Wave wave = Waves.Waves[m_WaveIndex];
				m_WaveWaitRound = wave.WaitRound;
			}
		}
	}

	/// <summary>
	/// Searches from the given unit itself and wraps to the front once if that unit is in the list;
	/// otherwise it scans from index 0 without wrapping, and it checks at most Count units either
	/// way.
	/// </summary>
	public bool FindUndoneUnit(ref Unit unit)
	{
		bool hasValue = true;
		int count = m_MyUnits.Count;
		int index = m_MyUnits.IndexOf(unit);
		if (index < 0) {
			index = 0;
			hasValue = false;
		}
		for (int checkedCount = 0; index < count && checkedCount < count; index++, checkedCount++) {
			if (!m_MyUnits[index].IsDone) {
				unit = m_MyUnits[index];
				return true;
			}
			if (hasValue && index + 1 == count) {
				index = -1;
			}
		}
		unit = null;
		return false;
	}

	/// <summary>
	/// Measures hex distance between centre indices; an earlier unit wins ties, and the barn
	/// replaces a unit only when strictly closer.
	/// </summary>
	public HexEntity FindEntityInRange(RSIndex origin, float range)
	{
		HexEntity result = null;
		float minDistance = float.MaxValue;
		for (int idx = 0; idx < m_MyUnits.Count; idx++) {
			int distance = RSIndex.Distance(origin, m_MyUnits[idx].HexIndex);
			if (distance <= range && distance < minDistance) {
				minDistance = distance;
				result = m_MyUnits[idx];
			}
		}
		if (MyBarn != null) {
			int distance = RSIndex.Distance(origin, MyBarn.HexIndex);
			if (distance <= range && distance < minDistance) {
				minDistance = distance;
				result = MyBarn;
			}
		}
		return result;
	}

	private void Start()
	{
		m_WaveHardness = 1;
		if (MyBarn != null) {
			// Snaps the barn to the centre of the hex under its current position and records that
			// index.
			RSIndex index = SceneSingleton<HexMap>.Instance.SampleIndex(CivMath._3DTo2D(MyBarn.transform.position));
			HexField field = SceneSingleton<HexMap>.Instance.GetField(index);
			MyBarn.Owner = this;
			MyBarn.HexIndex = field.Index;
			MyBarn.transform.position = CivMath._2DTo3D(field.Position);
		}
		if (IsAI) {
			m_AIMyEnemy = SceneSingleton<RoundManager>.Instance.Players[0];

			EnemyWave.Wave wave = Waves.Waves[m_WaveIndex];
			m_WaveWaitRound = wave.WaitRound;
		}
	}

	private void AITurn()
	{
		// Starts the brain once per turn; EndTurn clears m_RunningAITurn, and with no units
		// nothing starts, leaving IsFinish as BeginTurn set it.
		if (!m_RunningAITurn && m_MyUnits.Count > 0)
		{
			m_RunningAITurn = true;
			StopAllCoroutines();
			StartCoroutine(StartAiBrain());
		}
	}

	/// <summary>
	/// Repeats passes until no unit is walking. Each idle unit either marks that a target is in
	/// range or takes one step along a path to it; once movement stops, every unit in range attacks
	/// in turn, and the turn ends.
	/// </summary>
	private IEnumerator StartAiBrain()
	{
		List<RSIndex> movePath = new List<RSIndex>();
		bool inAttackRange = false;
		bool inMovement;
		while (true)
		{
			inMovement = false;
			for (int idx = m_MyUnits.Count - 1; idx >= 0; idx--)
			{
				Unit myUnit = m_MyUnits[idx];
				if (myUnit.CurrentState == Unit.State.Walk) {
					inMovement = true;
					continue;
				}
				HexEntity target = m_AIMyEnemy.FindEntityInRange(myUnit.HexIndex, myUnit.FullRange);
				if (target == null) {
					target = m_AIMyEnemy.MyBarn;
				}
				if (target == null) {
					continue;
				}
				if (myUnit.IsInRange(target)) {
					inAttackRange = true;
					continue;
				}
				SceneSingleton<HexMap>.Instance.CalculatePath(myUnit, target, movePath);
				// With ReconstructPath's goal-first order, the entry before the last is the cell
				// next to the unit; more than two entries ensures the step never lands on the
				// target, e.g. [target, A, start] steps to A.
				if (movePath.Count > 2) {
					RSIndex targetIndex = movePath[movePath.Count - 2];
					inMovement |= myUnit.WalkTo(targetIndex);
				}
				movePath.Clear();
				yield return null;
			}
			yield return null;
			if (!inMovement) {
				if (inAttackRange) {
					for (int idx = m_MyUnits.Count - 1; idx >= 0; idx--) {
						Unit myUnit = m_MyUnits[idx];
						HexEntity target = m_AIMyEnemy.FindEntityInRange(myUnit.HexIndex, myUnit.FullRange);
						if (target == null) {
							target = m_AIMyEnemy.MyBarn;
						}
						if (target == null) {
							continue;
						}
						if (!myUnit.IsInRange(target)) {
							continue;
						}
						yield return StartCoroutine(myUnit.Attack(target));
					}
				}
				break;
			}
		}
		m_IsFinish = true;
	}

	private Unit CreateNewUnit(Unit unit, Vector3 position)
	{
		// create new unit
		unit = (Unit)Instantiate(unit, position, Quaternion.identity);
		unit.transform.parent = SceneSingleton<HexMap>.Instance.transform;
		unit.Owner = this;
		return unit;
	}

	private void UserTurn()
	{
		if (MyState == ActionState.Upgrade) {
			// The checks run in sequence, so a single call can advance MyState through several
			// states.
			MyState++;
		}
		if (MyState == ActionState.Production) {
			if (MyBarn == null || MyBarn.IsDone) {
				MyState++;
			}
		}
		if (MyState == ActionState.Units) {
			bool allMoved = true;
			for (int idx = 0; idx < m_MyUnits.Count; idx++) {
				if (!m_MyUnits[idx].IsDone) {
					allMoved = false;
					break;
				}
			}
			if (allMoved) {
				MyState++;
			}
		}
		if (MyState == ActionState.Waiting) {
		}
		// Done() sets Finish directly, the only way shown here to leave a state that has no
		// advance rule.
		if (MyState == ActionState.Finish) {
			m_IsFinish = true;
		}
	}
}
