/*
 * Game over panel, hidden on Awake. Show activates it with its fade-in, and the buttons load
 * either the main menu or the game scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIGameOver : SceneSingleton<UIGameOver>
{

	private Animator m_Animator;

	protected override void Awake()
	{
		base.Awake();

		m_Animator = GetComponent<Animator>();

		gameObject.SetActive(false);
	}

	public void Show()
	{
		gameObject.SetActive(true);
		m_Animator.Play("GameOverFadeIn");
	}

	public void OnClickLeave()
	{
		Application.LoadLevel("Mainmenu");
	}

	public void OnClickRestart()
	{
		Application.LoadLevel("Game");
	}
}
