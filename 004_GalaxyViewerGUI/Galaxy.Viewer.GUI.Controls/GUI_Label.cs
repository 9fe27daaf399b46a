/*
 * A text label that never takes hover or click input. It draws a plain background behind its text
 * only when ShowBackground is set.
 */
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.GUI.Controls
{
    public class GUI_Label : UIControl
    {
        public bool ShowBackground;
        /// <summary>
        /// Reports 1 until TextLines has been filled.
        /// </summary>
        public int LineWrapCount => TextLines == null ? 1 : TextLines.Length;

        public GUI_Label(string strText) : base(strText)
        {
            ShowBackground = false;
            cTextVAlign = UICVerticalAlign.Middle;
            cTextOffset = new Vector2(0, 5);
        }
        
        public override void RenderTiles_Generate()
        {
            // Without ShowBackground no tiles are generated, and Draw skips the background too.
            if (ShowBackground)
            {
                RenderTiles_Plain();
                RenderTiles_Update(false);
            }
        }

        public override bool InputTest_Hover(Point MousePos)
        {
            return false;
        }

        public override bool InputTest_Click(Point MousePos, bool ButtonLeft, bool ButtonUp)
        {
            return false;
        }

        public override void Draw()
        {
            if (!cVisible) return;
            
            if (ShowBackground) Draw_Background();
            Draw_Text();
        }
    }
}
