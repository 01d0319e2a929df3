/*
 * In-game menu, hidden on Awake. Show activates it and plays its fade-in, Resume hides it, and
 * Surrender loads the main menu; Shown tracks visibility.
 */
using UnityEngine;

public class UIGameMenu : SceneSingleton<UIGameMenu>
{


	private Animator m_Animator;
	public bool Shown;

	protected override void Awake()
	{
		base.Awake();

		m_Animator = GetComponent<Animator>();

		this.gameObject.SetActive(false);
		Shown = false;
	}



	public void Show()
	{
		gameObject.SetActive(true);
		m_Animator.Play("GameOverFadeIn");
		Shown = true;
	}

	public void Hide()
	{
		Shown = false;
		gameObject.SetActive(false);
	}

	public void OnClickSurrender()
	{
		Application.LoadLevel("Mainmenu");
	}

	public void OnClickResume()
	{
		Hide();
	}
}
