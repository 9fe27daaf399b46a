using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Galaxy.Viewer.GUI.Controls
{
	public class GUI_ScrollBar : UIControl
	{
		#region Class Variables

		/// <summary>
		/// Is the scroller currently being dragged?
		/// </summary>
		public bool IsDragging;

		private float MouseOffSetY;
		private int cButtonSize;
		private readonly int BarButtonHeight;

		/// <summary>
		/// Extra horizontal space (in pixels) either side of the scroll bar that still counts as hovered while dragging
		/// </summary>
		private const int ScrollWidthBuffer = 30;
		#endregion

		#region Class Properties

		public Delegate_ControlEvent Event_OnChange { get; set; }

		/// <summary>
		/// Max value the scroll bar can go to
		/// </summary>
		public int ScrMax { get; set; }

		/// <summary>
		/// Always the negated ScrollValue, set by Scroll_SetPosition.
		/// </summary>
		public int ScrollOffset { get; set; }

		/// <summary>
		/// Number (in pixels) the scroll value is by clicking the up or down arrows
		/// </summary>
		public int ScrollClickAmount { get; set; }

		/// <summary>
		/// Current pixel offset for the scroll bar
		/// </summary>
		public int ScrollValue { get; set; }

		#endregion

		#region Class Constructor

		public GUI_ScrollBar(Delegate_ControlEvent onScroll, int scrollClickAmount)
			: base(string.Empty)
		{
			this.ScrollClickAmount = scrollClickAmount;
			this.BarButtonHeight = 32;
			this.cWidth = 16;
			this.BlockInsideRenderTarget = true;

			this.cAnchorTop = this.cAnchorRight = this.cAnchorBottom = true;

			if (onScroll != null)
			{
				this.Event_OnChange = onScroll;
			}
		}

		#endregion

		#region Class Update

		/// <summary>
		/// Is called to generate (create) the tiles which make up this UIControl, together with setting up the tile clip masks for the tiles.
		/// 
		/// We need a different version of this function for the Scrollbar so we sub-class and change it here
		/// </summary>
		public override void RenderTiles_Generate()
		{
			List<GUITextureTile> tileList = new List<GUITextureTile>();

			GUITextureTile tileTopLeft = UIUtils.GetTileTemplate();
			GUITextureTile tileBottomRight = UIUtils.GetTileTemplate();
			GUITextureTile tileMiddleScroller = UIUtils.GetTileTemplate();

			cButtonSize = UIGlobals.UITheme.ClipManager.tile_size / 2;

			//We only need to render a few tiles for this scroller (not the standard 9+) - top, bottom and the fill between them
			tileTopLeft.TilePosLocal = new Rectangle(0, 0, cButtonSize, cButtonSize);
			tileTopLeft.TileClipArea[0] = UIGlobals.UITheme.ClipManager.scroll_bup;

			tileBottomRight.TilePosLocal = new Rectangle(0, this.cHeight - cButtonSize, cButtonSize, cButtonSize);
			tileBottomRight.TileClipArea[0] = UIGlobals.UITheme.ClipManager.scroll_bdown;

			tileMiddleScroller.TilePosLocal = new Rectangle(0, cButtonSize, cButtonSize, this.cHeight - (cButtonSize * 2));
			tileMiddleScroller.TileClipArea[0] = UIGlobals.UITheme.ClipManager.scroll_fill;
			
			//We use a different tile for our actual scrollbar (the part we move up and down)
			GUITextureTile tileScroller = UIUtils.GetTileTemplate();
			// The thumb must stay last in the tile list. Scroll_UpdateBarPos addresses it as
			// RenderTiles[cTileCount - 1].
			tileScroller.TilePosLocal = new Rectangle(0, cButtonSize, cButtonSize, BarButtonHeight);
			tileScroller.TileClipArea[0] = UIGlobals.UITheme.ClipManager.scroll_bar;

			//Add tiles to list...
			tileList.Add(tileMiddleScroller);
			tileList.Add(tileTopLeft);
			tileList.Add(tileBottomRight);
			tileList.Add(tileScroller);

			this.RenderTiles = tileList.ToArray();
			this.cTileCount = tileList.Count();

			this.RenderTiles_Update(false);
		} //Function End

		#endregion
		#region Class Events

		public override void Update(GameTime gTime)
		{
			base.Update(gTime);

			if (this.IsDragging)
			{
				//Translate the movement into a percentage
				float Perc = (this.MouseOffSetY - 32f) / (cHeight - 64) * 100;

				//And convert to the math (pixel amount relative to ScrollMax)
				float ConvPixel = (float)this.ScrMax / 100 * Perc;

				// Runs every frame while dragging, so Event_OnChange fires each frame.
				Scroll_SetPosition((int)ConvPixel);
			}
		} //Function End

		public override bool InputTest_Hover(Point MousePos)
		{
			if (this.cVisible)
			{
				if (this.CheckInsideRenderTarget)
				{
					// Inside a render target, the mouse is made relative to the parent.
					MousePos.X -= this.cParent.cAbsLeft;
					MousePos.Y -= this.cParent.cAbsTop;
				}

				//Only use X when dragging - to allow dragging outside of control realms...
				if (IsDragging) {
					// While dragging, 30 pixels of horizontal slack count as hover.
					this.cHover = (MousePos.X > (this.cAbsLeft - ScrollWidthBuffer)) && (MousePos.X < (this.cAbsRight + ScrollWidthBuffer)) && (MousePos.Y > this.cAbsTop) && (MousePos.Y < this.cAbsBottom);
				} else {
					this.cHover = (MousePos.X > cAbsLeft) && (MousePos.X < this.cAbsRight) && (MousePos.Y > this.cAbsTop) && (MousePos.Y < this.cAbsBottom);
				}

				// Leaving the hover area ends the drag.
				if (IsDragging && !this.cHover) {
					IsDragging = false;
				}

				//Always test the controls in this container, if this is a container - allows adjust controls WITHOUT this container being hovered - still want this behaviour for controls.
				if (this.CheckInsideRenderTarget && !this.cParent.cHover) {
					this.ForceChildHoverOff();
				}
				else {
					if (this.cHover || this.cHoverChildCount > 0) {
						foreach (var ctrl in this.cChildControls.Values) {
							ctrl.InputTest_Hover(MousePos);
						}
					}
				}
				return this.cHover || this.cHoverChildCount > 0;
			}
			else {
				return false;
			}
		}

		public override bool InputTest_Click(Point MousePos, bool ButtonLeft, bool ButtonUp)
		{
			//We do not need to check children as they will not be able to be clicked as block behind scrollbar (its just the area outside the scrollbar container that they might be).
			if (this.cEnabled && this.cVisible && this.cHover)
			{
				// Press starts a drag. Release ends it, and within cButtonSize of either end it
				// steps by ScrollClickAmount.
				if (ButtonLeft)
				{
					if (ButtonUp) {
						IsDragging = false;
						if (this.CheckInsideRenderTarget) {
							MousePos.X -= this.cParent.cAbsLeft;
							MousePos.Y -= this.cParent.cAbsTop;
						}

						if (MousePos.Y < this.cAbsTop + cButtonSize) {
							this.Scroll_Move(0 - this.ScrollClickAmount);
						}
						else if (MousePos.Y > this.cAbsBottom - cButtonSize) {
							this.Scroll_Move(this.ScrollClickAmount);
						}
					}
					else
					{
						this.IsDragging = true;
					}
				}
				return true;
			}
			else 
			{
				return false;
			}
		} //Function End

		public override bool InputTest_Drag(Point MousePos)
		{
			if (IsDragging)
			{
				if (this.CheckInsideRenderTarget) {
					MousePos.X -= cParent.cAbsLeft;
					MousePos.Y -= cParent.cAbsTop;
				}

				// Offset from the bar top, consumed by Update.
				MouseOffSetY = MousePos.Y - this.cAbsTop;
			}
			return IsDragging;
		}

		#endregion

		#region Class Methods

		public void Scroll_Reset()
		{
			this.Scroll_SetPosition(0);
		}

		private void Scroll_Move(int MoveBy)
		{
			int newVal = this.ScrollValue + MoveBy;
			this.Scroll_SetPosition(newVal);
		}

		public void Scroll_SetPosition(int nValue)
		{
			// If ScrMax is negative, the clamp yields 0, the range check below fails, and nothing
			// changes or fires.
			nValue = Math.Max(0, Math.Min(nValue, this.ScrMax));
			if (nValue >= 0 && nValue <= this.ScrMax) {
				this.ScrollValue = nValue;
				this.ScrollOffset = 0 - this.ScrollValue;
				this.Scroll_UpdateBarPos();

				// Fires even when the value did not change.
				if (this.Event_OnChange != null) {
					this.Event_OnChange(this);
				}
			}
		}

		/// <summary>
		/// Updates the relative pixel movement of the scroller button
		/// </summary>
		private void Scroll_UpdateBarPos()
		{
			//We have ScrollMax corresponding to 100% - if value is 0, shoot back 0
			float Perc = (float)ScrollValue / (float)ScrMax * 100;

			float MyPix = 0;

			if (Perc > 0)
			{
				MyPix = ((cHeight - 32 - BarButtonHeight) / 100f) * Perc;
			}

			this.RenderTiles[this.cTileCount - 1].TilePosLocal.Y = 16 + (int)MyPix;
			this.RenderTiles[this.cTileCount - 1].TilePosLocal.Height = BarButtonHeight;
			this.RenderTiles_Update(false);
		}

		#endregion
	}
}
