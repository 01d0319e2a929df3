/*
 * Runs a production panel for one barn at a time: Activate stores the barn, shows the panel and
 * refreshes every list element from it, and a clicked element starts production in that barn and
 * then refreshes the panel again.
 */
using UnityEngine;

public class BarnProduction : SceneSingleton<BarnProduction> {
	Barn m_CurrentBarn;

	[SerializeField] private ProductionListElement[] m_Elements;

	public void Activate(Barn barn){
		m_CurrentBarn = barn;
		gameObject.SetActive(true);
		for(int i=0; i<m_Elements.Length; i++){
			m_Elements[i].UpdateContent(barn);
		}
	}
	public void Deactivate(){
		m_CurrentBarn = null;
		gameObject.SetActive(false);
	}

	public void OnClickProduceElement(ProductionListElement element){
		if(m_CurrentBarn != null){
			m_CurrentBarn.StartProduction(element.ReferenceUnit);
			Activate(m_CurrentBarn);
		}
	}

	protected override void Awake(){
		base.Awake();
		for(int i=0; i<m_Elements.Length; i++){
			m_Elements[i].MyController = this;
		}
		// Hides the panel at startup and clears the barn, so clicks before Activate do nothing.
		Deactivate();
	}
}
