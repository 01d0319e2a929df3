/*
 * Produces one unit at a time. StartProduction records the unit prefab and its cost, and each
 * BeginTurn subtracts Production until the cost is paid. The unit is then spawned at the first
 * waypoint child, entered on the map at the last waypoint's hex and given to the owner, and a
 * coroutine walks it out through the waypoints while the fence door opens and closes. IsDone is
 * true only while a unit is queued and no exit walk is playing.
 */
using System.Collections;
using UnityEngine;

public class Barn : HexEntity
{
	public Animator FenceDoor;
	public int Production;
	public int Level;
	public Unit BuildUnit;
	public int RemainingProduction;
	private bool m_WaitAnimation;
	public Transform Waypoint;

	public bool IsDone
	{
		get
		{
			if (BuildUnit == null)
				return false;
			if (m_WaitAnimation) {
				return false;
			}
			return true;
		}
	}

	private void Start()
	{
		SceneSingleton<UIBarnInfo>.Instance.Setup(this);
	}

	public void StartProduction(Unit unit)
	{
		BuildUnit = unit;
		RemainingProduction = unit.Cost;
	}

	/// <summary>
	/// Rounds up by adding 0.999 before truncating: cost 8 at production 3 gives 2.667 + 0.999 → 3
	/// rounds.
	/// </summary>
	public int GetRemainingRounds(int Cost)
	{
		return (int)((float)Cost / Production + 0.999f);
	}

	public void BeginTurn()
	{
		// A remaining cost of zero means nothing is queued, so turns without a unit do nothing.
		if (RemainingProduction > 0) {
			RemainingProduction -= Production;
			if (RemainingProduction <= 0) {
				RemainingProduction = 0;
				CreateNewUnit();
			}
		}
	}

	private void CreateNewUnit()
	{
		Unit unit = BuildUnit;
		BuildUnit = null;

		unit = (Unit)Instantiate(unit, Waypoint.GetChild(0).position, Quaternion.identity);
		unit.transform.parent = SceneSingleton<HexMap>.Instance.transform;
		unit.Owner = Owner;

		// Occupancy is set at the final waypoint's hex right away, before the walk, so the cells
		// are taken while the unit is still moving.
		RSIndex index = SceneSingleton<HexMap>.Instance.SampleIndex(CivMath._3DTo2D(Waypoint.GetChild(Waypoint.childCount - 1).position));
		SceneSingleton<HexMap>.Instance.SetHexFieldEntity(index, unit.HexSize, unit);
		unit.HexIndex = index;
		Owner.AddUnit(unit);

		// Cancels any earlier exit walk so only one coroutine drives the door and m_WaitAnimation.
		StopAllCoroutines();
		StartCoroutine(this.WalkWaypoints(unit, Waypoint, 1));
	}

	/// <summary>
	/// Offset 1 skips the spawn child; the unit visits children offset through childCount-2 in
	/// turn, then its hex centre, and each leg waits until Unit.ActionWalk switches it back to
	/// Idle.
	/// </summary>
	private IEnumerator WalkWaypoints(Unit unit, Transform waypoints, int offset)
	{
		m_WaitAnimation = true;
		FenceDoor.CrossFade("Open", 0.1f);
		while (offset < waypoints.childCount - 1) {
			unit.Target = waypoints.GetChild(offset).position;
			unit.SwitchState(Unit.State.Walk);
			yield return null;
			while (unit.CurrentState != Unit.State.Idle) {
				yield return null;
			}
			offset++;
		}

		unit.Target = CivMath._2DTo3D(SceneSingleton<HexMap>.Instance.SamplePosition(unit.HexIndex));
		unit.SwitchState(Unit.State.Walk);
		yield return null;
		while (unit.CurrentState != Unit.State.Idle)
			yield return null;
		FenceDoor.CrossFade("Close", 0.1f);
		m_WaitAnimation = false;
	}
}
