/*
 * One entry in a barn's production list for a single unit type. Awake fills in name and cost from
 * ReferenceUnit. UpdateContent shows rounds and progress for a given barn. Clicks go to
 * MyController, which must be set by the owning BarnProduction.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ProductionListElement : MonoBehaviour, IPointerClickHandler
{
	[System.NonSerialized]
	public BarnProduction MyController;

	public Unit ReferenceUnit;

	public Text txt_Name;

	public Text txt_Cost;

	public Text txt_Rounds;

	public Slider slide_Progress;

	public RectTransform img_active;

	public void UpdateContent(Barn barn)
	{
		if (ReferenceUnit == barn.BuildUnit)
		{
			this.img_active.gameObject.SetActive(true);
			this.slide_Progress.gameObject.SetActive(true);
			this.txt_Rounds.text = barn.GetRemainingRounds(barn.RemainingProduction).ToString();
			// Progress is the paid share of the cost; for example, cost 10 with 4 remaining gives
			// 0.6.
			this.slide_Progress.value = (1f - (float)barn.RemainingProduction / ReferenceUnit.Cost);
		}
		else
		{
			this.img_active.gameObject.SetActive(false);
			this.slide_Progress.gameObject.SetActive(false);
			// Entries not being built show the rounds a full build would take.
			this.txt_Rounds.text = barn.GetRemainingRounds(ReferenceUnit.Cost).ToString();
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		this.MyController.OnClickProduceElement(this);
	}

	void Awake()
	{
		this.txt_Name.text = ReferenceUnit.Name;
		this.txt_Cost.text = ReferenceUnit.Cost.ToString();
	}
}
