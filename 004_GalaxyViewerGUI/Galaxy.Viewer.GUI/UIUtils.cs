/*
 * Static helpers that measure text width with a SpriteFont and hand out a tile template whose four
 * clip rectangles start empty.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Galaxy.Viewer.GUI
{
public class UIUtils
{
    private static GUITextureTile BlankTextureTile;
    private static Rectangle[] BlankClipArray;

    static UIUtils()
    {
        BlankClipArray = new Microsoft.Xna.Framework.Rectangle[4];
        BlankClipArray[0] = Rectangle.Empty;
        BlankClipArray[1] = Rectangle.Empty;
        BlankClipArray[2] = Rectangle.Empty;
        BlankClipArray[3] = Rectangle.Empty;
        BlankTextureTile = new GUITextureTile();
    }

    /// <summary>
    /// Calculate horizontal width of given text using this fonts spacings
    /// </summary>
    public static int CalculateTextWidth(SpriteFont obFont, string MeasureText)
    {
        // MeasureString returns a float width, and the cast truncates it, so 52.7 becomes 52.
        return (int)(obFont.MeasureString(MeasureText).X);
    }

    public static GUITextureTile GetTileTemplate()
    {
        // Each call gets its own cloned array, so edits to it never reach the stored blank array.
        BlankTextureTile.TileClipArea = (Rectangle[])BlankClipArray.Clone();
        return BlankTextureTile;
    }
}
}
