/*
 * Sets the global listener volume from a slider and cycles the quality level through Low, Medium
 * and High.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIOptions : MonoBehaviour
{
	public Slider AudioSlider;

	private enum EQualityLevel
	{
		Low,
		Medium,
		High,
		COUNT
	}
	
	public int m_CurrentQuality;
	public Text m_QualityText;

	public void OnChangeAudioVolume()
	{
		AudioListener.volume = AudioSlider.value;
	}

	void Start()
	{
		m_CurrentQuality = QualitySettings.GetQualityLevel();
		// A level outside 0-2 prints as its number, because the enum has no name for it.
		m_QualityText.text = ((EQualityLevel)m_CurrentQuality).ToString();
	}

	public void OnChangeQuality()
	{
		m_CurrentQuality++;

		// Wraps from High back to Low, so only the first three quality levels are reached.
		if (m_CurrentQuality >= (int)EQualityLevel.COUNT)
		{
			m_CurrentQuality = 0;
		}

		QualitySettings.SetQualityLevel(m_CurrentQuality);
		m_QualityText.text = ((EQualityLevel)m_CurrentQuality).ToString();
	}
}
