/*
 * Drifts the object toward random points around its start position. Every Delay seconds a new
 * point is drawn, the aim blends from the previous point to the new one, and when WigglePosition
 * is set the transform eases toward that aim at rate Fade.
 */
using UnityEngine;

public class TransformWiggle : MonoBehaviour 
{
	
	public bool UseCivTime = false;
	public bool WigglePosition = false;
	public float Strenght = 0f;
	public float Delay = 0f;
	public float Fade = 0f;
	public float WeightX = 0f;
	public float WeightY = 0f;
	public float WeightZ = 0f;
	Vector3 basePosition;
	Vector3 tmpPosition;
	Vector3 tmpPosition1;
	Vector3 tmpPosition2;
	float counter;
	// Use this for initialization
	
	void Awake ()
	{
		counter = 0f;
		basePosition = transform.position;
		tmpPosition1 = NewPosition();
		tmpPosition2 = NewPosition();

	}
	
	// Update is called once per frame
	void Update ()
	{

		float dt = Time.deltaTime;
		// Fraction of the delay that has elapsed; with Delay 2 and counter 0.5 it is 0.75, and it
		// is forced to 0 right after a new point is drawn.
		float l = (Delay - counter) / Delay;
		if (counter <= 0)
		{
			Wiggle();
			l = 0f;
		}
		tmpPosition = Vector3.Lerp(tmpPosition1, tmpPosition2, l);
		if(WigglePosition)
		{
			// Eases by Fade*dt, clamped to 1, so high Fade values snap directly to the aim.
			transform.position = Vector3.Lerp(transform.position, tmpPosition, Mathf.Clamp01(Fade*dt));
		}
		counter -= dt;
	}
	
	void Wiggle()
	{
		counter = Delay;
		tmpPosition1 = tmpPosition2;
		tmpPosition2 = NewPosition();
	}

	Vector3 NewPosition()
	{
		Vector3 random = Random.insideUnitSphere;

		// A point inside the unit sphere, scaled per axis by the weights and then by Strenght,
		// offset from the start position.
		return (basePosition + new Vector3(random.x * WeightX, random.y * WeightY, random.z * WeightZ) * Strenght);
	}
}
