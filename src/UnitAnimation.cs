/*
 * Drives a unit's Animator through configurable parameter names, skipping any left empty. Start
 * fires the idle-special trigger forever at a fixed random interval. PlayAttack fires the attack
 * trigger and, if a projectile is set, waits its delay, shoots and waits until it stops running.
 * OnChangeState holds the walk bool true only in Walk.
 */
using System.Collections;
using UnityEngine;

public class UnitAnimation : MonoBehaviour {
	protected Animator m_Animator;
	public Trajectory projectile;

	public string WalkBoolean = "bWalk";
	public string HitTrigger = "tHit";
	public string VictoryTrigger = "tVictory";
	public string AttackTrigger = "tAttack";
	public string IdleSpezialTrigger = "tIdleSpezial";

	protected virtual void Awake()
	{
		m_Animator = GetComponent<Animator>();
	}

	protected virtual IEnumerator Start()
	{
		if (!string.IsNullOrEmpty(IdleSpezialTrigger)) {
			// The interval is drawn once; Random.Range with int arguments excludes 50, giving 40
			// to 49 seconds.
			WaitForSeconds wait = new WaitForSeconds(UnityEngine.Random.Range(40, 50));
			while (true)
			{
				yield return wait;
				m_Animator.SetTrigger(IdleSpezialTrigger);
			}
		}
	}

	public void PlayHit()
	{
		if (!string.IsNullOrEmpty(HitTrigger)) {
			m_Animator.SetTrigger(HitTrigger);
		}
	}

	public void PlayVictory()
	{
		if (!string.IsNullOrEmpty(VictoryTrigger)) {
			m_Animator.SetTrigger(VictoryTrigger);
		}
	}

	public virtual IEnumerator PlayAttack(Transform target)
	{
		if (!string.IsNullOrEmpty(AttackTrigger)) {
			m_Animator.SetTrigger(AttackTrigger);
		}
		if (projectile != null) {
			yield return new WaitForSeconds(projectile.PlayDelay);
			projectile.Shot(target);
			while (projectile.Run)
				yield return null;
		}
	}

	public virtual IEnumerator PlayDie()
	{
		// Ends immediately, so Unit.Dead proceeds at once unless a subclass overrides this.
		yield break;
	}

	public virtual void OnChangeState(Unit.State state)
	{
		if (!string.IsNullOrEmpty(WalkBoolean)) {
			m_Animator.SetBool(WalkBoolean, state == Unit.State.Walk);
		}
	}
}
