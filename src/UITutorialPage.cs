/*
 * Pages through tutorial panels one at a time. The Next and Previous clicks move the page index,
 * and UpdatePages clamps it to the page range, hides the forward or back button at either end and
 * shows only the current page.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITutorialPage : MonoBehaviour
{
	public Transform[] m_Pages;

	public RectTransform m_ButtonForward;
	public RectTransform m_ButtonBackward;

	private int m_CurrentPage;


	void Start()
	{
		m_CurrentPage = 0;
		UpdatePages();
	}

	void UpdatePages()
	{
		// Clamping here and below keeps repeated clicks from moving the index past either end.
		if (m_CurrentPage <= 0)
		{
			m_CurrentPage = 0;
			m_ButtonForward.gameObject.SetActive(true);
			m_ButtonBackward.gameObject.SetActive(false);
		}
		else if (m_CurrentPage >= m_Pages.Length - 1)
		{
			m_CurrentPage = m_Pages.Length - 1;
			m_ButtonBackward.gameObject.SetActive(true);
			m_ButtonForward.gameObject.SetActive(false);
		}
		else
		{
			m_ButtonBackward.gameObject.SetActive(true);
			m_ButtonForward.gameObject.SetActive(true);
		}

		DeactivateAll(m_CurrentPage);
	}

	public void OnClickNext()
	{
		m_CurrentPage++;
		UpdatePages();
	}

	public void OnClickPrevious()
	{
		m_CurrentPage--;
		UpdatePages();
	}




	void DeactivateAll()
	{
		for (int i = 0; i < m_Pages.Length; i++)
		{
			m_Pages[i].gameObject.SetActive(false);
		}
		
	}
	/// <summary>
	/// Activates the page at index exception and deactivates every other one; an index outside the
	/// array hides all pages.
	/// </summary>
	void DeactivateAll(int exception)
	{
		for (int i = 0; i < m_Pages.Length; i++)
		{
			if (i == exception)
			{
				m_Pages[i].gameObject.SetActive(true);
			}
			else
			{
				m_Pages[i].gameObject.SetActive(false);
			}
		}

	}
}
