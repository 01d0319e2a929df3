/*
 * Shows the round action buttons that match a player's state and forwards their clicks to
 * RoundManager. Awake collects every child UIRoundElement, links each back to this manager and
 * hides it. Update refreshes the round number and the enemy's wave wait count every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRoundManager : SceneSingleton<UIRoundManager>
{
	UIRoundElement[] m_Elements;

	[SerializeField]
	private Text m_RoundLabel;
	[SerializeField]
	private Text m_WaveLabel;

	[SerializeField]
	private Player Enemy;

	public void Show(Player player)
	{
		for (int i = 0; i < m_Elements.Length; i++)
		{
			// Each element is shown only when its State equals the player's current state.
			m_Elements[i].gameObject.SetActive(m_Elements[i].State == player.MyState);
		}
	}

	public void Hide()
	{
		for (int i = 0; i < m_Elements.Length; i++)
		{
			m_Elements[i].gameObject.SetActive(false);
		}
	}

	public void OnClickRoundElement(UIRoundElement element)
	{
		SceneSingleton<RoundManager>.Instance.ExecuteActionState(element.State);
	}

	protected override void Awake()
	{
		base.Awake();
		
		// Passing true includes inactive children, so buttons hidden at design time are found too.
		m_Elements = GetComponentsInChildren<UIRoundElement>(true);

		for (int i = 0; i < m_Elements.Length; i++)
		{
			m_Elements[i].MyController = this;

			m_Elements[i].gameObject.SetActive(false);
		}
	}

	void Update()
	{
		m_RoundLabel.text = "Round " + SceneSingleton<RoundManager>.Instance.RoundCount;
		m_WaveLabel.text = Enemy.m_WaveWaitRound.ToString();
	}
}
