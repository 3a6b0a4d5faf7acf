// Stand-in for 2D Toolkit's tile map namespace tk2dRuntime.TileMap. One script imports the namespace but uses none of
// its types; this type only makes the namespace exist.
namespace tk2dRuntime.TileMap
{
	public class TileInfo { }
}
