/*
 * Plays an attack in which the pig riding the catapult is the projectile. Both animators are
 * triggered, and the coroutine waits until OnShotPig sets the flag. It then detaches the pig,
 * flies it with the shared trajectory until it stops running, and re-parents it to the anchor with
 * its local pose reset.
 */
using System.Collections;
using UnityEngine;

public class CatapultAnim : UnitAnimation
{
	private bool m_ShotPig;
	[SerializeField]
	private Animator m_PigAnimator;
	[SerializeField]
	private Transform m_Anchor;

	public override IEnumerator PlayAttack(Transform target)
	{
		// Reset on every attack so a flag left from an earlier shot cannot skip the wait.
		m_ShotPig = false;
		// play attack anim
		if (!string.IsNullOrEmpty(this.AttackTrigger)) {
			this.m_PigAnimator.SetTrigger(this.AttackTrigger);
			this.m_Animator.SetTrigger(this.AttackTrigger);
		}
		// wait for event
		while (!this.m_ShotPig)
			yield return null;
		// un parent pig from catapult
		this.m_PigAnimator.transform.parent = null;
		// move pig over projectile
		this.projectile.A = this.m_Anchor;
		this.projectile.Projectile = this.m_PigAnimator.transform;
		this.projectile.Shot(target);
		// wait until shot done
		while (this.projectile.Run)
			yield return null;
		// The trajectory releases the pig before it is re-parented and snapped back onto the
		// anchor.
		this.projectile.Projectile = null;
		this.m_PigAnimator.transform.parent = this.m_Anchor;
		this.m_PigAnimator.transform.localPosition = Vector3.zero;
		this.m_PigAnimator.transform.localRotation = Quaternion.identity;
	}

	public void OnShotPig()
	{
		m_ShotPig = true;
	}
}
