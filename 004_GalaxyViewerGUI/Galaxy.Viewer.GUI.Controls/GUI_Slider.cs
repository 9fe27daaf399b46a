using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Galaxy.Viewer.GUI.Controls
{
	/// <summary>
	/// Horizontal slider that maps a value between Min and Max to the X position of a draggable
	/// button.
	/// </summary>
	public class GUI_Slider : UIControl
	{
		#region Class Variables

		/// <summary>
		/// Is the slider button currently being dragged?
		/// </summary>
		private bool IsDragging;

		private float MouseOffSetX;
		private readonly float Min;
		private readonly float Max;
		/// <summary>
		/// Cached because both the drag conversion and the button placement scale by it.
		/// </summary>
		private readonly float Range;
		#endregion

		#region Class Properties

		public Delegate_ControlEvent Event_OnChange { get; set; }

		public float SliderValue { get; private set; }

		#endregion

		#region Class Constructor

		public GUI_Slider(float min, float max) : this(min, max,  0)
		{
		}

		public GUI_Slider(float min, float max, float value)
			: base(string.Empty)
		{
			Min = min;
			Max = max;
			Range = max - min;
			SliderValue = value;
		    
			

		}

		#endregion

		#region Class Update

		/// <summary>
		/// Is called to generate (create) the tiles which make up this UIControl, together with setting up the tile clip masks for the tiles.
		/// 
		/// We need a different version of this function for the Slider so we sub-class and change it here
		/// </summary>
		public override void RenderTiles_Generate()
		{
			List<GUITextureTile> tileList = new List<GUITextureTile>();

			GUITextureTile tileTopLeft = UIUtils.GetTileTemplate();
			GUITextureTile tileTopRight = UIUtils.GetTileTemplate();
			GUITextureTile tileMiddleScroller = UIUtils.GetTileTemplate();

			// Every slider tile is a square of half the theme tile size.
			int cSize = (UIGlobals.UITheme.ClipManager.tile_size / 2);

			//We only need to render a few tiles for this slider (not the standard 9+) - left, right and the fill between them
			tileTopLeft.TilePosLocal = new Rectangle(0, 0, cSize, cSize);
			tileTopLeft.TileClipArea[0] = UIGlobals.UITheme.ClipManager.slider_l;

			tileTopRight.TilePosLocal = new Rectangle(this.cWidth - cSize, 0, cSize, cSize);
			tileTopRight.TileClipArea[0] = UIGlobals.UITheme.ClipManager.slider_r;

			tileMiddleScroller.TilePosLocal = new Rectangle(cSize, 0, this.cWidth - (cSize * 2), cSize);
			tileMiddleScroller.TileClipArea[0] = UIGlobals.UITheme.ClipManager.slider_c;

			//We use a different tile for our actual slider button (the part we move left and right)
			GUITextureTile tileScroller = UIUtils.GetTileTemplate();
			tileScroller.TilePosLocal = new Rectangle(0, 0, cSize, cSize);
			tileScroller.TileClipArea[0] = UIGlobals.UITheme.ClipManager.slider_but;

			//Add tiles to list...
			tileList.Add(tileMiddleScroller);
			tileList.Add(tileTopLeft);
			tileList.Add(tileTopRight);
			// The button must stay the last tile, because Slider_UpdateBarPos moves
			// RenderTiles[cTileCount - 1].
			tileList.Add(tileScroller);

			this.RenderTiles = tileList.ToArray();
			this.cTileCount = tileList.Count();

			this.RenderTiles_Update(false);

			// Must run after RenderTiles and cTileCount are set, since it indexes the last tile.
			Slider_UpdateBarPos();
		} //Function End

		#endregion
		#region Class Events

		public override void Update(GameTime gTime)
		{
			base.Update(gTime);

			// The mouse offset less an 8 pixel margin is taken over the width less 16. With cWidth
			// 116 and offset 58 that is 50%, which for Min 0 and Max 10 gives 5.
			if (this.IsDragging)
			{
				//Translate the movement into a percentage
				float Perc = (this.MouseOffSetX - 8) / (this.cWidth - 16) * 100f;

				//And convert to the range
				float ConvPixel = MathHelper.Clamp(((Perc * Range) / 100f) + Min, Min, Max);

				// Clamping keeps the value in range, so OnChange fires on every Update while
				// dragging, even when the value has not changed.
				Slider_SetPosition(ConvPixel, true);
			}
		} //Function End

		public override bool InputTest_Hover(Point mousePos)
		{
            bool testState = base.InputTest_Hover(mousePos);

            // Moving off the control ends any drag in progress.
            if(!testState)
            {
                IsDragging = false;
                return false;
            }
            

            return true;
        
		}

		public override bool InputTest_Click(Point mousePos, bool buttonLeft, bool buttonUp)
		{
			//We do not need to check children as they will not be able to be clicked as block behind scrollbar (its just the area outside the scrollbar container that they might be).
			if (this.cEnabled && this.cVisible && this.cHover)
			{
				if (buttonLeft)
				{
					// A left press starts a drag and a left release ends it. Other buttons only
					// consume the click.
					this.IsDragging = !buttonUp;
				}
				return true;
			}
			else 
			{
				return false;
			}
		} //Function End

		public override bool InputTest_Drag(Point mousePos)
		{
			if (IsDragging)
			{
				// Inside a render target the mouse is first made relative to the parent's absolute
				// origin.
				if (CheckInsideRenderTarget) {
					mousePos.X -= cParent.cAbsLeft;
					mousePos.Y -= cParent.cAbsTop;
				}

                MouseOffSetX = mousePos.X - cAbsLeft;
			}
			return IsDragging;
		}

		#endregion

		#region Class Methods

		public void Slider_Reset()
		{
			// Resets to 0 rather than Min, so this does nothing when 0 lies outside Min..Max.
			this.Slider_SetPosition(0, true);
		}
		
		public void Slider_SetPosition(float nValue, bool raiseEvent)
		{
			// Out-of-range values are dropped without clamping and raise no event.
			if (nValue >= this.Min && nValue <= this.Max) {
				this.SliderValue = nValue;
				this.Slider_UpdateBarPos();

				if (raiseEvent && this.Event_OnChange != null) {
					this.Event_OnChange(this);
				}
			}
		}

		/// <summary>
		/// Updates the relative pixel movement of the scroller button
		/// </summary>
		private void Slider_UpdateBarPos()
		{
			//We have the max corresponding to 100% - if value is 0, shoot back 0
			float Perc = ((SliderValue - Min) * 100f) / Range;

			float MyPix = 0;

			// A percentage of zero or less leaves the button at X 0. For example, value 5 of 0..10
			// on a 116 wide slider gives 50% of 100, so 50 pixels.
			if (Perc > 0)
			{
				MyPix = ((cWidth - 16) / 100f) * Perc;
			}

			// Convert.ToInt32 rounds to the nearest integer rather than truncating.
			this.RenderTiles[cTileCount-1].TilePosLocal.X = Convert.ToInt32(MyPix);
			this.RenderTiles_Update(false);
		}

        public override void Draw()
        {
            if (cVisible)
            {
                Draw_Background();
            }
        }
        #endregion
    }
}
