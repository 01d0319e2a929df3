using UnityEngine;

/// <summary>
/// Converts between world positions and points on the ground plane (x, z).
/// </summary>
public static class CivMath
{
	public static Vector2 _3DTo2D(Vector3 position)
	{
		return new Vector2(position.x, position.z);
	}

	public static Vector3 _2DTo3D(Vector2 position)
	{
		return new Vector3(position.x, 0f, position.y);
	}
}
