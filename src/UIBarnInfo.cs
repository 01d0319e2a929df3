/*
 * Keeps a hit point slider Height units above the barn passed to Setup and refreshes it every
 * frame while that barn exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBarnInfo : SceneSingleton<UIBarnInfo>
{

	private Barn MyBarn;
	public Slider slider;

	public float Height;
	public void Setup(Barn barn)
	{
		MyBarn = barn;

		transform.position = barn.transform.position
							+ Vector3.up * Height;
	}

	void Update()
	{
		if (MyBarn)
		{
			slider.maxValue = MyBarn.HitPoints;
			slider.value = MyBarn.CurrentHitPoints;
		}
	}
}
