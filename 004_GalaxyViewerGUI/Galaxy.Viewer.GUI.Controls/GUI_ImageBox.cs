using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics; 

namespace Galaxy.Viewer.GUI.Controls
{
    // Generic container for holding a single image for preview purposes [Dialogs]
    public class GUI_ImageBox : UIControl
    {
        protected Texture2D image_texture;
        protected Rectangle image_clip;
        protected Rectangle image_area;

        protected bool RenderBorder;
        protected bool RenderUnderlay;
        protected int BorderWidth;
        protected bool RetainAspectRatio;
        protected bool CenterOnResize;
        /// <summary>
        /// This is the anchor box from SetAnchorDefault. Aspect fitting and centring always measure
        /// against it, not the current, possibly shrunk size.
        /// </summary>
        private Rectangle Size_Original;

        /// <summary>
        /// If this ImageBox is used as a large tile-grid image viewer, it will use this to read/write the
        /// current texture's object tag. This will need to be replaced if this control can be used elsewhere.
        /// </summary>
        public Guid OptionalTag;
        
        public GUI_ImageBox(Texture2D TexRef, Rectangle ClipArea, bool Border = false, bool RetainAR = false) : base(string.Empty)
        {
            image_texture = TexRef;
            image_clip = ClipArea;
            RenderBorder = Border;
            RetainAspectRatio = RetainAR;
            // BorderWidth stays 0 without a border, so the checkerboard offset and the image inset
            // are then zero.
            if (RenderBorder) BorderWidth = 4;
        }

        public override void SetAnchorDefault(int left, int top, int width, int height)
        {
            base.SetAnchorDefault(left, top, width, height);
            // SetAnchorDefault must run before CalculateRenderArea when RetainAspectRatio is set.
            // Otherwise Size_Original is empty and the size computes to 0x0.
            Size_Original = new Rectangle(left, top, width, height);
        }

        public override void CalculateRenderArea(bool IncChildren = false)
        {
            if (RetainAspectRatio)
            {
                // resize the control width and height to match image's aspect ratio
                float aspWidth = (float)Size_Original.Width / image_texture.Width;
                float aspHeight = (float)Size_Original.Height / image_texture.Height;
                // The smaller scale makes the image fit inside the box. For example, a 200x100 box
                // and a 400x100 texture give scales 0.5 and 1, so the result is 200x50.
                float aspMin = aspWidth < aspHeight ? aspWidth : aspHeight;
                // Convert.ToInt32 rounds to the nearest integer, and exact halves go to the even
                // number.
                cHeight = System.Convert.ToInt32(image_texture.Height * aspMin);
                cWidth = System.Convert.ToInt32(image_texture.Width * aspMin);
                if (CenterOnResize)
                {
                    // For example, box top 10, box height 100 and cHeight 50 give top 10 + 50 - 25
                    // = 35.
                    cLeft = Size_Original.Left + ((Size_Original.Width / 2) - (cWidth / 2));
                    cTop = Size_Original.Top + ((Size_Original.Height / 2) - (cHeight / 2));
                }
            }
            base.CalculateRenderArea(false);
            // The image area is in absolute coordinates, so it must be taken after the base call
            // updates cAbsLeft and cAbsTop.
            image_area = new Rectangle(cAbsLeft, cAbsTop, cWidth, cHeight);
            if (RenderBorder)
            {
                // shrink image area to accomodate border
                image_area.X += BorderWidth;
                // The border takes 4 pixels on each side, so a 200x50 area becomes 192x42, offset
                // by 4 on each axis.
                image_area.Y += BorderWidth;
                image_area.Width -= (BorderWidth * 2);
                image_area.Height -= (BorderWidth * 2);
            }
        }
        
        public override void RenderTiles_Generate()
        {
            List<GUITextureTile> cTilesLocal = new List<GUITextureTile>();
            if (RenderBorder) RenderTiles_Border(cTilesLocal);
            // The checkerboard is sized from image_area, so CalculateRenderArea must have run
            // before this.
            if (RenderUnderlay) RenderTiles_Checkerboard(cTilesLocal);

            // Convert to an array and update the number of tiles
            RenderTiles = cTilesLocal.ToArray();
            cTileCount = cTilesLocal.Count;
            RenderTiles_Update(false);
        }

        private void RenderTiles_Border(List<GUITextureTile> arr_tiles)
        {
            // right/left borders are multiple tiles, top/bottom borders are individual
            int WDiv = 2;

            // Setup our starting points - everything else is derived from these.
            Point Start_Left = new Point(0, UIGlobals.UITheme.ClipManager.tile_size);
            Point Start_Right = new Point(cWidth - UIGlobals.UITheme.ClipManager.tile_size, UIGlobals.UITheme.ClipManager.tile_size);
            Point Start_Top = new Point(UIGlobals.UITheme.ClipManager.tile_size, 0);
            Point Start_Bottom = new Point(UIGlobals.UITheme.ClipManager.tile_size, cHeight - UIGlobals.UITheme.ClipManager.tile_size);

            int HeightInner = cHeight - (UIGlobals.UITheme.ClipManager.tile_size * 2);
            int WidthInner = cWidth - (UIGlobals.UITheme.ClipManager.tile_size *2);
            // This counts full segments plus one final partial segment. With tile_size 16 and
            // cHeight 100, HeightInner is 68 and a segment is 32, so V_Limit is 3 and the last
            // segment is 68 % 32 = 4 high. When the inner size is an exact multiple, the last
            // segment is 0 high.
            int V_Limit = (HeightInner / (UIGlobals.UITheme.ClipManager.tile_size *WDiv))+1;
            int H_Limit = (WidthInner / (UIGlobals.UITheme.ClipManager.tile_size*WDiv))+1;

            // TL / BL Entries
            for (int i = 0; i < V_Limit; i++)
            {
                GUITextureTile n1 = UIUtils.GetTileTemplate();
                GUITextureTile n2 = UIUtils.GetTileTemplate();

                n1.TilePosLocal = new Rectangle(Start_Left.X, Start_Left.Y + (UIGlobals.UITheme.ClipManager.tile_size * WDiv) * i, UIGlobals.UITheme.ClipManager.tile_size, UIGlobals.UITheme.ClipManager.tile_size*WDiv);
                n2.TilePosLocal = new Rectangle(Start_Right.X, Start_Right.Y + (UIGlobals.UITheme.ClipManager.tile_size * WDiv) * i, UIGlobals.UITheme.ClipManager.tile_size, UIGlobals.UITheme.ClipManager.tile_size*WDiv);
                n1.TileClipArea[0] = UIGlobals.UITheme.ClipManager.con_border_l;
                n2.TileClipArea[0] = UIGlobals.UITheme.ClipManager.con_border_r;

                if (i == V_Limit - 1)
                {
                    // The clip and the position are trimmed together, so the texture is cut off,
                    // not squashed.
                    int vTileHeight = HeightInner % (UIGlobals.UITheme.ClipManager.tile_size * WDiv);
                    n1.TileClipArea[0].Height = vTileHeight;
                    n1.TilePosLocal.Height = vTileHeight;
                    n2.TileClipArea[0].Height = vTileHeight;
                    n2.TilePosLocal.Height = vTileHeight;
                }
                arr_tiles.Add(n1);
                arr_tiles.Add(n2);
            }

            // T / B Entries
            for (int i = 0; i < H_Limit; i++)
            {
                GUITextureTile n1 = UIUtils.GetTileTemplate();
                GUITextureTile n2 = UIUtils.GetTileTemplate();
                n1.TilePosLocal = new Rectangle(Start_Top.X + (UIGlobals.UITheme.ClipManager.tile_size * WDiv) * i, Start_Top.Y, UIGlobals.UITheme.ClipManager.tile_size*WDiv, UIGlobals.UITheme.ClipManager.tile_size);
                n2.TilePosLocal = new Rectangle(Start_Bottom.X + (UIGlobals.UITheme.ClipManager.tile_size * WDiv) * i, Start_Bottom.Y, UIGlobals.UITheme.ClipManager.tile_size*WDiv, UIGlobals.UITheme.ClipManager.tile_size);
                n1.TileClipArea[0] = UIGlobals.UITheme.ClipManager.con_border_t;
                n2.TileClipArea[0] = UIGlobals.UITheme.ClipManager.con_border_b;

                if (i == H_Limit - 1)
                {
                    int hTileWidth = WidthInner % (UIGlobals.UITheme.ClipManager.tile_size * WDiv);
                    n1.TileClipArea[0].Width = hTileWidth;
                    n1.TilePosLocal.Width = hTileWidth;
                    n2.TileClipArea[0].Width = hTileWidth;
                    n2.TilePosLocal.Width = hTileWidth;
                }

                arr_tiles.Add(n1);
                arr_tiles.Add(n2);
            }

            GUITextureTile cornerTL = UIUtils.GetTileTemplate();
            GUITextureTile cornerTR = UIUtils.GetTileTemplate();
            GUITextureTile cornerBL = UIUtils.GetTileTemplate();
            GUITextureTile cornerBR = UIUtils.GetTileTemplate();
            cornerTL.TilePosLocal = new Rectangle(Start_Left.X, 0, UIGlobals.UITheme.ClipManager.tile_size, UIGlobals.UITheme.ClipManager.tile_size);
            cornerTR.TilePosLocal = new Rectangle(Start_Right.X, 0, UIGlobals.UITheme.ClipManager.tile_size, UIGlobals.UITheme.ClipManager.tile_size);
            cornerBL.TilePosLocal = new Rectangle(Start_Left.X, cHeight - UIGlobals.UITheme.ClipManager.tile_size, UIGlobals.UITheme.ClipManager.tile_size, UIGlobals.UITheme.ClipManager.tile_size);
            cornerBR.TilePosLocal = new Rectangle(Start_Right.X, cHeight - UIGlobals.UITheme.ClipManager.tile_size, UIGlobals.UITheme.ClipManager.tile_size, UIGlobals.UITheme.ClipManager.tile_size);
            cornerTL.TileClipArea[0] = UIGlobals.UITheme.ClipManager.con_corner_tl;
            cornerTR.TileClipArea[0] = UIGlobals.UITheme.ClipManager.con_corner_tr;
            cornerBL.TileClipArea[0] = UIGlobals.UITheme.ClipManager.con_corner_bl;
            cornerBR.TileClipArea[0] = UIGlobals.UITheme.ClipManager.con_corner_br;
            arr_tiles.Add(cornerTL);
            arr_tiles.Add(cornerTR);
            arr_tiles.Add(cornerBL);
            arr_tiles.Add(cornerBR);
        }

        private void RenderTiles_Checkerboard(List<GUITextureTile> arr_tiles)
        {
            int tileSize = UIGlobals.UITheme.ClipManager.tile_size * 2;
            
            // Cells are two tiles square: x full columns plus one partial column at sx == x, and
            // the same for rows.
            int x = image_area.Width / tileSize;
            int y = image_area.Height / tileSize;
            int xL = image_area.Width % tileSize;
            int yL = image_area.Height % tileSize;
            
            for (int sx = 0; sx <= x; sx++)
            {
                for (int sy = 0; sy <= y; sy++)
                {
                    GUITextureTile nTile = UIUtils.GetTileTemplate();
                    // Tile positions are local, so the BorderWidth offset starts the grid inside
                    // the border.
                    nTile.TilePosLocal = new Rectangle(BorderWidth + (sx * tileSize), BorderWidth + (sy * tileSize), tileSize, tileSize);
                    nTile.TileClipArea[0] = UIGlobals.UITheme.ClipManager.transp_checker;
                    if (sx == x)
                    {
                        // The remainder is 0 on an exact fit, which leaves a zero-width final
                        // column.
                        nTile.TileClipArea[0].Width = xL;
                        nTile.TilePosLocal.Width = xL;
                    }
                    if (sy == y)
                    {
                        nTile.TileClipArea[0].Height = yL;
                        nTile.TilePosLocal.Height = yL;
                    }
                    arr_tiles.Add(nTile);
                }
            }
        }

        /// <summary>
        /// Set a new texture for this preview window and recalculate the area afterward.
        /// </summary>
        /// <param name="MainImage">A new texture to use on the next Draw method.</param>
        /// <param name="EnableCheckerboard">If true, enables/disables the preview of transparent areas.</param>
        /// <param name="centerOnResize">If true, the image will be centered IF the RetainAspectRatio flag is set.</param>
        public void SetTexture(Texture2D MainImage, bool EnableCheckerboard, bool centerOnResize)
        {
            SetTexture(MainImage, new Rectangle(0, 0, MainImage.Width, MainImage.Height), EnableCheckerboard, centerOnResize);
        }

        /// <summary>
        /// Set the new texture for this preview window and specify an image clipping area.
        /// </summary>
        /// <param name="MainImage">A new texture to use on the next Draw method.</param>
        /// <param name="clipping">Clipping area for the source texture</param>
        /// <param name="EnableCheckerboard">If true, enables/disables the preview of transparent areas.</param>
        /// <param name="centerOnResize">If true, the image will be centered IF the RetainAspectRatio flag is set.</param>
        public void SetTexture(Texture2D MainImage, Rectangle clipping, bool EnableCheckerboard, bool centerOnResize)
        {
            image_texture = MainImage;
            RenderUnderlay = EnableCheckerboard;
            CenterOnResize = centerOnResize;
            image_clip = clipping;

            CalculateRenderArea(false);
            
            // regenerate the tiles if checkerboard or retain aspect are set
            if (RetainAspectRatio || RenderUnderlay) RenderTiles_Generate();
        }

        /// <summary>
        /// Standard Draw override.
        /// </summary>
        public override void Draw()
        {
            // Background tiles exist only when there is a border or an underlay.
            if (RenderBorder || RenderUnderlay) Draw_Background();
            UIGlobals.SpriteBatchAlpha.Draw(image_texture, image_area, image_clip, Color.White);
        }
    }
}
