/*
 * Controls a movable, attacking map entity through a small state machine. SwitchState records the
 * state and informs UnitAnimation, while Update moves toward Target during Walk and eases rotation
 * toward m_ViewDir. WalkTo and Attack each spend one action point. Dead frees the unit's hexes,
 * removes it from its owner and destroys it. BeginTurn heals by the owner's m_UnitHeal and
 * restores action points and the one attack per turn.
 */
using System;
using System.Collections;
using UnityEngine;

public class Unit : HexEntity
{
	private UnitAnimation m_UnitAnimation;

	public int Cost = 8;
	public int ActionPoints = 2;
	public bool SkipTurn;
	public bool HasAttacked;
	public int CurrentActionPoints;
	public int Strength = 2;
	public int Range = 1;
	public Vector3 Target;
	public float WalkSpeed = 1;

	private Quaternion m_ViewDir = Quaternion.identity;
	public State CurrentState;

	/// <summary>
	/// Done when idle and either skipping the turn or out of action points.
	/// </summary>
	public bool IsDone
	{
		get
		{
			if (CurrentState != State.Idle)
				return false;
			if (SkipTurn) {
				return true;
			}
			if (CurrentActionPoints >= 1) {
				return false;
			}
			return true;
		}
	}

	public int FullRange
	{
		// Adds the footprint radius, so a size-1 unit with Range 1 reaches entities 2 hexes from
		// its centre.
		get { return Range + HexSize; }
	}

	void OnDrawGizmosSelected()
	{
		float size = (HexSize * 2) + 1;
		size *= 3;
		Vector3 pos = transform.position + (Vector3.up * Height * 0.5f);
        Vector3 scale = new Vector3(size, Height, size);
        Gizmos.DrawWireCube(pos, scale);
		Gizmos.DrawWireSphere(transform.position, (FullRange + 1) * 3.2f);
	}

	protected override void Awake()
	{
		base.Awake();
		m_UnitAnimation = GetComponent<UnitAnimation>();
		m_ViewDir = transform.rotation;
		BeginTurn();
	}

	void Update()
	{
		switch (CurrentState) {
		case State.Idle:
			break;
		case State.Walk:
			ActionWalk();
			break;
		case State.Attack:
			break;
		case State.Prepare:
			break;
		case State.Die:
			break;
		case State.Upgate:
			break;
		case State.Victory:
			break;
		case State.Loos:
			break;
		default:
			break;
		}
		transform.rotation = Quaternion.Lerp(transform.rotation, m_ViewDir, 5 * Time.deltaTime);
	}

	public void SwitchState(State state)
	{
		CurrentState = state;
		m_UnitAnimation.OnChangeState(state);
	}

	/// <summary>
	/// Rejects quickly by centre distance minus the target's size, then scans every grid cell
	/// within FullRange of its own centre for a field holding the entity.
	/// </summary>
	public bool IsInRange(HexEntity entity)
	{
		int distance = RSIndex.Distance(this.HexIndex, entity.HexIndex) - entity.HexSize;
		if (distance > this.FullRange)
			return false;
		int range = FullRange;
		RSIndex origin = HexIndex;
		int gridSize = SceneSingleton<HexMap>.Instance.GridSize;
		for (int r = -range; r <= range; r++) {
			for (int s = Mathf.Max(-range, -r - range), e = Mathf.Min(range, -r + range); s <= e; s++) {
				RSIndex pos = origin + new RSIndex(r, s);
				pos = pos.ToArrayIndex();
				if (pos.R >= 0 && pos.S >= 0 && pos.R < gridSize && pos.S < gridSize) {
					if (SceneSingleton<HexMap>.Instance.GetField(pos.R, pos.S).Entity == entity)
						return true;
				}
			}
		}
		return false;
	}

	public void BeginTurn()
	{
		if (Owner != null) {
			ChangeHitPoints(Owner.m_UnitHeal);
		}
		SkipTurn = false;
		// True here means an attack is still available this turn; Attack requires it and clears
		// it.
		HasAttacked = true;
		CurrentActionPoints = ActionPoints;
	}

	private void ActionWalk()
	{
		Transform t = transform;
		Vector3 pos = t.position;
		// MoveTowards lands exactly on Target, so the equality test below ends the walk.
		pos = Vector3.MoveTowards(pos, Target, WalkSpeed * Time.deltaTime);
		t.position = pos;

		if (pos == Target)
		{
			SwitchState(State.Idle);
		}
		else
		{
			m_ViewDir = Quaternion.LookRotation(Target - pos);
		}
	}

	public IEnumerator Attack(HexEntity target)
	{
		Vector3 viewDir = CivMath._2DTo3D(SceneSingleton<HexMap>.Instance.SamplePosition(target.HexIndex)) - transform.position;
		// A zero direction, when the target's hex centre is this position, falls back to identity
		// instead of LookRotation.
		m_ViewDir = viewDir == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(viewDir);

		// Without an action point or available attack the coroutine only turns the unit and then
		// ends.
		if (CurrentActionPoints > 0 && HasAttacked) {
			CurrentActionPoints--;
			HasAttacked = false;

			Debug.Log("Unit Attack " + this + " -> " + target);
			SceneSingleton<CameraBehaviour>.Instance.transform.position = transform.position;
			yield return new WaitForSeconds(1f);
			float angle;
			// Waits until Update's rotation easing is within 0.1 degrees of the new facing.
			do {
				angle = Quaternion.Angle(m_ViewDir, transform.rotation);
				yield return null;
			} while (angle > 0.1f);

			yield return StartCoroutine(m_UnitAnimation.PlayAttack(target.transform));

			// Damage lands after the attack animation; only Unit targets get a death or hit
			// reaction, while other entities just lose hit points.
			target.ChangeHitPoints(-Strength);
			if (target is Unit) {
				if (target.CurrentHitPoints <= 0) {
					yield return StartCoroutine(((Unit)target).Dead());
				}
				else {
					((Unit)target).m_UnitAnimation.PlayHit();
				}
			}

			yield return new WaitForSeconds(1f);
		}
	}

	public IEnumerator Dead()
	{
		Debug.Log("Unit Dead " + this);
		yield return StartCoroutine(m_UnitAnimation.PlayDie());
		// Occupancy and the owner's list are cleared before the object is destroyed.
		SceneSingleton<HexMap>.Instance.SetHexFieldEntity(HexIndex, HexSize, null);
		Owner.RemoveUnit(this);
		Owner = null;
		Destroy(gameObject);
	}

	/// <summary>
	/// Moves map occupancy to target immediately, before the walk animation; isNew skips clearing
	/// old cells; returns false with no action points or when already there.
	/// </summary>
	public bool WalkTo(RSIndex target, bool isNew = false)
	{
		if (CurrentActionPoints > 0 && HexIndex != target) {
			CurrentActionPoints--;
			if (!isNew) {
				SceneSingleton<HexMap>.Instance.SetHexFieldEntity(HexIndex, HexSize, null);
			}
			SceneSingleton<HexMap>.Instance.SetHexFieldEntity(target, HexSize, this);
			HexIndex = target;
			Target = CivMath._2DTo3D(SceneSingleton<HexMap>.Instance.SamplePosition(target));
			SwitchState(State.Walk);
			return true;
		}
		return false;
	}

	public enum State
	{
		Idle,
		Walk,
		Attack,
		Prepare,
		Die,
		Upgate,
		Victory,
		Loos,
	}
}
