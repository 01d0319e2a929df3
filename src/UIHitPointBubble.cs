/*
 * Places a hit point change label above an entity and turns the text toward the main camera
 * through LookAt. Positive values show green, zero or negative red. OnFinishHitpoint destroys the
 * bubble.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIHitPointBubble : MonoBehaviour
{
	[SerializeField]
	private Text m_Text;
	[SerializeField]
	private LookAt m_LookAtText;

	public void ShowHitPoint(HexEntity entity, float hitpointValue)
	{
		this.transform.position = entity.transform.position + Vector3.up * entity.Height;
		this.transform.rotation = Quaternion.identity;

		this.m_Text.text = hitpointValue.ToString("0.0");
		this.m_LookAtText.Target = Camera.main.transform;

		if (hitpointValue > 0f)
		{
			this.m_Text.color = Color.green;
		}
		else
		{
			this.m_Text.color = Color.red;
		}
	}

	public void OnFinishHitpoint()
	{
		Destroy(gameObject);
	}
}
