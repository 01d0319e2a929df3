/*
 * Base component for anything placed on the hex map, holding its owner, hex index and footprint
 * size, and hit points that start full in Awake.
 */
using UnityEngine;

// root class for units and buildings
public class HexEntity : MonoBehaviour
{
	public Player Owner;
	public string Name;
	public float HitPoints = 10;
	public float CurrentHitPoints;
	public RSIndex HexIndex;
	public int HexSize;
	public float Height;

	/// <summary>
	/// Clamps to 0..HitPoints and shows a bubble only for the actual change: at 3 of 10, +10 shows
	/// +7; returns whether the entity still has hit points.
	/// </summary>
	public bool ChangeHitPoints(float amount)
	{
		float old = CurrentHitPoints;
		CurrentHitPoints = Mathf.Clamp(CurrentHitPoints + amount, 0, HitPoints);
		if (CurrentHitPoints - old != 0)
		{
			UIHitPointBubble prefab = Resources.Load<UIHitPointBubble>("UI/HitPoint");
			prefab = (UIHitPointBubble)Instantiate(prefab);
			prefab.ShowHitPoint(this, (CurrentHitPoints - old));
		}
		return CurrentHitPoints > 0;
	}

	protected virtual void Awake()
	{
		CurrentHitPoints = HitPoints;
	}
}
