/*
 * Gives a scene object a hex footprint size and holds no other state or behaviour.
 */
using UnityEngine;

public class HexObstacle : MonoBehaviour {
	public int HexSize;
}
