// Stand-in of the ClipperLib polygon library, which no package registry here serves: HexMapOverlay
// only declares a list of IntPoint paths and calls nothing of it, so the type alone stands here.
namespace ClipperLib
{
	public struct IntPoint { }
}
