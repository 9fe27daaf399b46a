/*
 * Shows a non-interactive bar whose fill grows towards a target width in proportion to value over
 * max. There are two tiles: a full-width background and a fill tile. Update widens the fill tile
 * each frame. SetProgress and layout changes recompute the target through Calculate_Progress. Draw
 * paints the background in white, then the fill in the default colour, then the text.
 */
using System;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.GUI.Controls
{
    public class GUI_ProgressBar : UIControl
    {
        private float progress_max = 100;
        private float progress_value = 0;
        private float progress_percent = 0;

        private float LerpWidth_Current = 0;
        private float LerpWidth_Target = 0;
        private bool Lerp_Working = false;
        private float LerpTime = 0;
        /// <summary>
        /// The divisor for elapsed lerp time; the blend factor reaches 1 after 10 seconds.
        /// </summary>
        private const float LerpSpeed = 10;

        #region CONSTRUCTOR

        public GUI_ProgressBar( string strText) : base(strText)
        {
            SetColour(UITileType.Default, new Color(0.4f, 0.8f, 0.4f));
            cTextHAlign = UICHorizontalAlign.Centre;
            cTextVAlign = UICVerticalAlign.Middle;
        }

        #endregion CONSTRUCTOR
        #region FUNCTIONS

        public override bool InputTest_Hover(Point MousePos)
        {
            return false;
        }

        public override bool InputTest_Click(Point MousePos, bool ButtonLeft, bool ButtonUp)
        {
            return false;
        }

        public override void CalculateRenderArea(bool IncChildren = true)
        {
            base.CalculateRenderArea(IncChildren);

            Calculate_Progress();
        }

        /// <summary>
        /// Growth is eased by lerping from the current width with a rising factor. If the target is
        /// at or below the current width, the fill jumps there at once and the animation stops.
        /// </summary>
        public override void Update(GameTime elapsed)
        {
            if (Lerp_Working == true)
            {
                if (LerpWidth_Current < LerpWidth_Target)
                {
                    LerpTime += Convert.ToSingle(elapsed.ElapsedGameTime.TotalSeconds);
                    // Example: after a total of 0.5 seconds the factor is 0.05, so each frame
                    // moves 5 percent of the remaining gap.
                    LerpWidth_Current = MathHelper.Lerp(LerpWidth_Current, LerpWidth_Target, (LerpTime / LerpSpeed));
                }
                else
                {
                    LerpWidth_Current = LerpWidth_Target;
                    Lerp_Working = false;
                    LerpTime = 0;
                }

                RenderTiles[1].TilePosLocal = new Rectangle(0, 0, Convert.ToInt32(LerpWidth_Current), cHeight);
                RenderTiles_Update(false);
            }
        }

        public override void RenderTiles_Generate()
        {
            // The fill tile starts 1 pixel wide and is resized by Update.
            cTileCount = 2;

            GUITextureTile tileCenter = UIUtils.GetTileTemplate();
            GUITextureTile tileCenterMod = UIUtils.GetTileTemplate();

            tileCenter.TilePosLocal = new Rectangle(0, 0, cWidth, cHeight);
            tileCenter.TileClipArea[0] = UIGlobals.UITheme.ClipManager.win_center;

            tileCenterMod.TilePosLocal = new Rectangle(0, 0, 1, cHeight);
            tileCenterMod.TileClipArea[0] = UIGlobals.UITheme.ClipManager.fill_white;

            RenderTiles = new GUITextureTile[cTileCount];
            RenderTiles[0] = tileCenter;
            RenderTiles[1] = tileCenterMod;

            RenderTiles_Update(false);

            Calculate_Progress();
        }

        /// <summary>
        /// Zero is replaced by 100 so that Calculate_Progress never divides by zero.
        /// </summary>
        public void SetProgressMax(float MaxValue)
        {
            progress_max = MaxValue;
            if (progress_max == 0)
            {
                progress_max = 100;
            }
        }

        /// <summary>
        /// With Addition, the value is added to the current one. Only the upper bound is clamped,
        /// and every call restarts the animation timer.
        /// </summary>
        public void SetProgress(float progValue, bool Addition = false)
        {
            if (Addition == true)
                progress_value += progValue;
            else
                progress_value = progValue;

            if (progress_value > progress_max)
            {
                progress_value = progress_max;
            }

            Calculate_Progress();

            Lerp_Working = true;
            LerpTime = 0;
        }

        /// <summary>
        /// Example: a width of 200, max 100 and value 25 give 25 percent and a target width of 50.
        /// </summary>
        private void Calculate_Progress()
        {
            progress_percent = (progress_value / progress_max) * 100;
            LerpWidth_Target = (cWidth / 100f) * progress_percent;
        }

        public override void Draw()
        {
            if (cVisible == true)
            {
                UIGlobals.SpriteBatchAlpha.Draw(UIGlobals.UITheme.Texture_GUI.GetTexture, RenderTiles[0].TilePosAbs, RenderTiles[0].TileClipArea[0], Color.White);
                UIGlobals.SpriteBatchAlpha.Draw(UIGlobals.UITheme.Texture_GUI.GetTexture, RenderTiles[1].TilePosAbs, RenderTiles[1].TileClipArea[0], cColour_RTile[0]);

                base.Draw_Text();
            }
        }

        #endregion FUNCTIONS
    }
}
