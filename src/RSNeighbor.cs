/// <summary>
/// The six neighbour directions, in the order of RSIndex.Directions.
/// </summary>
public enum RSNeighbor
{
	MidRight,		// R0
	TopRight,		// NO
	TopLeft,		// NW
	MidLeft,		// L
	BottomLeft,		// SW
	BottomRight,	// SE
}
