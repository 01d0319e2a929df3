/*
 * Crossfades between a normal and a combat track. Start plays both sources muted at zero volume,
 * then fades the normal one in. From then on, PlayNormal and PlayCombat only change volumes, and
 * only when the state actually switches. The object persists across scene loads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class MusicManager : SceneSingleton<MusicManager>
{
	[SerializeField]
	private AudioSource m_Normal;
	[SerializeField]
	private AudioSource m_Combat;

	private bool m_InNormal;

	[SerializeField]
	private float m_NormalValue = 1f;
	[SerializeField]
	private float m_CombatValue = 1f;

	public void PlayNormal()
	{
		if(m_InNormal == false)
		{
			m_InNormal = true;

			// Stops any running fade so it cannot overwrite the new volumes. The new fades start
			// from the full target values, not from the current volume.
			StopAllCoroutines();
			StartCoroutine(FadeMusic(m_Normal, 0f, m_NormalValue, 1f));
			StartCoroutine(FadeMusic(m_Combat, m_CombatValue, 0f, 1f));
		}
	}
	public void PlayCombat()
	{
		if (m_InNormal == true)
		{
			m_InNormal = false;

			StopAllCoroutines();
			StartCoroutine(FadeMusic(m_Normal, m_NormalValue, 0f, 1f));
			StartCoroutine(FadeMusic(m_Combat, 0f, m_CombatValue, 1f));
		}
	}

	// Use this for initialization
	void Start()
	{
		m_Normal.volume = 0f;
		m_Normal.mute = true;
		m_Normal.Play();

		m_Combat.volume = 0f;
		m_Combat.mute = true;
		m_Combat.Play();

		m_InNormal = true;
		StartCoroutine(FadeMusic(m_Normal, 0f, m_NormalValue, 1f));
	}

	protected override void Awake()
	{
		base.Awake();

		GameObject.DontDestroyOnLoad(this.gameObject);
	}


	private IEnumerator FadeMusic(AudioSource source, float volumeStart, float volumeEnd, float time)
	{
		source.mute = false;

		float timer = 0f;
		while(true)
		{
			timer += Time.deltaTime;
			// Lerp clamps timer/time above 1, so the last step lands exactly on volumeEnd.
			source.volume = Mathf.Lerp(volumeStart, volumeEnd, timer / time);
			if(timer >= time)
			{
				break;
			}
			else
			{
				yield return null;
			}
		}

		// A source faded to zero is muted again.
		source.mute = (volumeEnd == 0f);
	}
	
}
