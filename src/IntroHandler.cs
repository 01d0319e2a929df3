/*
 * Shows scene streaming progress on an intro screen, then opens the Mainmenu scene. Update samples
 * a KB/s figure about once a second and updates the slider and text until every scene can be
 * loaded, firing FadeOut once when that turns true. After that it switches scenes when
 * OnLogoFinish has run, or on any key press once OnLogoCancelable has run.
 */
using UnityEngine;
using UnityEngine.UI;

public class IntroHandler : MonoBehaviour {
	private bool m_LogoCancelable = false;
	private bool m_LogoFinish = false;
	private bool m_LoadSceneFinish = false;

	private Animator m_Animator;
	private float m_Timer = 0;
	private int m_LastBytes = 0;
	private int m_KBSpeed = 0;

	[SerializeField] private Slider m_Progress;
	[SerializeField] private Text m_ProgressText;

	void Awake(){
		m_Animator = gameObject.GetComponent<Animator>();
	}

	void Update () {
		if(this.m_Timer <= Time.unscaledTime){
			this.m_Timer = 1 + Time.unscaledTime;
			// Bytes streamed since the previous sample, in KB; the one-second interval makes this
			// a per-second rate.
			m_KBSpeed = (Application.streamedBytes - this.m_LastBytes) / 1024;
			this.m_LastBytes = Application.streamedBytes;
		}
		if(!m_LoadSceneFinish){
			float progress = this.LoadProgress();
			this.m_Progress.value = progress;
			this.m_ProgressText.text=(int)(progress*100)+"%  "+this.m_KBSpeed+" KB/s";
			bool isFinish = AllSceneLoaded();
			if(this.m_LoadSceneFinish != isFinish){
				m_Animator.SetTrigger("FadeOut");
			}
			this.m_LoadSceneFinish = isFinish;
		}
		if(m_LoadSceneFinish){
			if(m_LogoFinish || (m_LogoCancelable && Input.anyKeyDown)){
				Application.LoadLevel("Mainmenu");
			}
		}
	}
	
	private void OnLogoFinish(){
		this.m_LogoFinish = true;
	}
	
	private void OnLogoCancelable(){
		this.m_LogoCancelable = true;
	}
	
	private float LoadProgress(){
		int count = Application.levelCount;
		// Scene 0 counts as fully loaded, so three scenes at 1, 0.5 and 0 give 1.5 / 3 = 50%.
		float progress = 1;
		for(int i=1; i<count; ++i)
		{
			progress += Application.GetStreamProgressForLevel(i);
		}
		return progress/count;
	}
	
	private bool AllSceneLoaded(){
		int count = Application.levelCount;
		for(int i=0; i<count; ++i)
		{
			if(!Application.CanStreamedLevelBeLoaded(i))
				return false;
		}
		return true;
	}
}
