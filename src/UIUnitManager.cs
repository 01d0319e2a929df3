/*
 * Info panel for one selected unit. Show records the unit, fills the hit point slider and the stat
 * texts, and activates the panel. While active, LateUpdate follows the unit's transform, keeps the
 * slider current, sizes the field highlight to the unit's footprint and places the over-object
 * above the unit. Enabling and disabling the panel also toggles the highlight.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIUnitManager : SceneSingleton<UIUnitManager>
{
	private Transform m_Anchor;
	[SerializeField]
	private Image m_SelectionFieldHighlight;

	[SerializeField]
	private Slider m_HitPointProcess;
	[SerializeField]
	private Transform m_OverObject;

	[SerializeField]
	private Text txt_range;
	[SerializeField]
	private Text txt_def;
	[SerializeField]
	private Text txt_atk;


	private Unit m_Unit;

	public void Show(Unit unit)
	{
		m_Unit = unit;
		m_Anchor = unit.transform;

		m_HitPointProcess.maxValue = unit.HitPoints;
		m_HitPointProcess.value = unit.CurrentHitPoints;

		txt_atk.text = unit.Strength.ToString();
		txt_def.text = unit.HitPoints.ToString();
		txt_range.text = unit.Range.ToString();

		this.gameObject.SetActive(true);
	}

	public void Hide()
	{
		this.gameObject.SetActive(false);
	}

	protected virtual void OnEnable()
	{
		m_SelectionFieldHighlight.enabled = true;
	}

	protected virtual void OnDisable()
	{
		m_SelectionFieldHighlight.enabled = false;
	}

	protected virtual void LateUpdate()
	{
		Transform t = this.transform;

		// Show must have run before the panel is enabled, because m_Unit is read here without a
		// check.
		m_HitPointProcess.value = m_Unit.CurrentHitPoints;

		if (m_Anchor != null)
		{
			t.position = m_Anchor.position;

			m_SelectionFieldHighlight.transform.position = m_Anchor.position;
			// A unit of HexSize radius covers 2*HexSize+1 fields across; for example, HexSize 1
			// gives a scale of 3.
			m_SelectionFieldHighlight.transform.localScale = Vector3.one * (m_Unit.HexSize * 2 + 1);

			Vector3 over = m_Anchor.position + Vector3.up * m_Unit.Height;
			m_OverObject.transform.position = over;
		}
	}
}
