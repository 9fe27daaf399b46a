using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.GUI
{

 /// <summary>
 /// Copies of this struct share one TileClipArea array, because arrays are reference types.
 /// </summary>
 public struct GUITextureTile
 {
		// This is a position of this tile in an absolute form
		public Rectangle TilePosAbs;

		// This is a position of this tile in a form of [ 0 .. NumTiles ]. It is absolute within one GUI texture.
		public Rectangle TilePosLocal;

		// This is a array of clipping area for each tile type
		public Rectangle[] TileClipArea;
		
 }
}
