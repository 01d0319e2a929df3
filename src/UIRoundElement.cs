/*
 * Button for one round action; a click asks its UIRoundManager, which links itself here, to run
 * State.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIRoundElement : MonoBehaviour, IPointerClickHandler
{
	[System.NonSerialized]
	public UIRoundManager  MyController;
	public ActionState State;

	public void OnPointerClick(PointerEventData eventData)
	{
		MyController.OnClickRoundElement(this);
	}
}
