/*
 * Main menu buttons: each panel button hides all three panels before showing its own, so at most
 * one is visible; the quit and start buttons also hide them, and the developer button opens a page
 * through browser script.
 */
using UnityEngine;

class MainmenuHandler : MonoBehaviour {
	public Transform TeamPanel;
	public Transform OptionsPanel;
	public Transform TutorialPanel;

	void Awake(){
		DisableAll();
	}
	public void OnClickShowTeam(){
		DisableAll();
		TeamPanel.gameObject.SetActive(true);
	}
	public void OnClickShowOptions(){
		DisableAll();
		OptionsPanel.gameObject.SetActive(true);
	}
	public void OnClickShowTutorial(){
		DisableAll();
		TutorialPanel.gameObject.SetActive(true);
	}
	public void OnClickShowQuitGame(){
		DisableAll();
		Application.Quit();
	}
	public void OnClickDeveloperPage(){
		Application.ExternalEval("window.open('http://blog.studio.example/','Devblog')");
	}
	public void OnClickStartGame(){
		DisableAll();
		Application.LoadLevel("Game");
	}
	/// <summary>
	/// All three panel references must be set, since Awake calls this first.
	/// </summary>
	private void DisableAll(){
		TeamPanel.gameObject.SetActive(false);
		OptionsPanel.gameObject.SetActive(false);
		TutorialPanel.gameObject.SetActive(false);
	}
}
