/*
 * Implements a clickable button that draws either a three-part stretchable bar or a single themed
 * image, with a green overlay that pulses while flashing is on and fades out after a click.
 * RenderTiles_Generate builds the tiles from theme clips. RenderTiles_Update then copies them into
 * Active_RenderOverlay at absolute screen positions. Update moves Active_FadeTime each frame and
 * turns it into FadeColour, and Draw paints the overlay between background and text. The overlay
 * only takes its position from the last RenderTiles_Update call, so it follows the button only
 * after that runs again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.GUI.Controls
{
	public class GUI_Button : UIControl
	{
		/// <summary>
		/// Copy of the render tiles placed at absolute positions and drawn tinted by FadeColour. It
		/// stays null until the button has at least one tile.
		/// </summary>
		private GUITextureTile[] Active_RenderOverlay;
		private readonly float Active_FadeMax = 500; //in milliseconds
		/// <summary>
		/// Kept between 0 and Active_FadeMax by the clamps in Update_FadeIn and Update_FadeOut.
		/// Overlay strength is this value divided by Active_FadeMax.
		/// </summary>
		private float Active_FadeTime;
		private Color FadeColour;

		/// <summary>
		/// True while the pulse cycle runs. It can stay set after enableFlash goes false, because
		/// Update clears it only once the fade sits exactly at 0 or Active_FadeMax, which the
		/// clamps always reach.
		/// </summary>
		private bool FlashWorking;
		private bool enableFlash;
		/// <summary>
		/// Pulse direction: true climbs toward Active_FadeMax, false falls toward 0.
		/// </summary>
		private bool FlashUp;

		public ButtonType cButtonType;

		public bool EnableFlash
		{
			get { return enableFlash; }
			set {
				// Setting the same value does nothing. A real change restarts the cycle from a
				// dark, rising overlay. Switching off leaves FlashWorking set, so Update ends the
				// pulse on a boundary.
				if(enableFlash != value)
				{
					Active_FadeTime = 0;
					FlashUp = true;
					enableFlash = value;
					if(enableFlash)
					{
						FlashWorking = true;
					}
				}
			}
		}

		public GUI_Button(string strText, ButtonType enType, Delegate_ControlEvent eventClick) : base(strText)
		{
			cTextHAlign = UICHorizontalAlign.Centre;
			cTextVAlign = UICVerticalAlign.Middle;
			cButtonType = enType;
			cTextOffset = new Vector2(0,5);

			if(eventClick != null)
			{
				Event_OnClick += eventClick;
			}

			// Only standard buttons get these tints; every other type keeps the base class
			// colours.
			if(cButtonType == ButtonType.standard)
			{
				SetColour(UITileType.Default, new Color(0.5f, 0.5f, 1));
				SetColour(UITileType.Hover, new Color(0.6f, 0.6f, 1));
				SetColour(UITileType.Disabled, new Color(0.3f, 0.3f, 0.3f));
				SetColour(UITileType.Selected, new Color(0.5f, 0.5f, 1));

				SetTextColour(UITileType.Default, new Color(0.8f, 0.8f, 0.8f));
				SetTextColour(UITileType.Hover, new Color(1, 1, 1));
				SetTextColour(UITileType.Disabled, new Color(0.5f, 0.5f, 0.5f));
				SetTextColour(UITileType.Selected, new Color(1, 1, 1));
			}
		}

		public override void CalculateRenderArea(bool IncChildren = true)
		{
			// Standard buttons are forced to one tile high and at least two tiles wide so both end
			// caps fit. With a tile_size of 32, a requested width of 40 becomes 64 and the height
			// becomes 32.
			if(cButtonType == ButtonType.standard)
			{
				if(cWidth < UIGlobals.UITheme.ClipManager.tile_size * 2)
				{
					cWidth = UIGlobals.UITheme.ClipManager.tile_size * 2;
				}
				cHeight = UIGlobals.UITheme.ClipManager.tile_size;
			}
			
			base.CalculateRenderArea(IncChildren);
		}

		public override void RenderTiles_Generate()
		{
			List<GUITextureTile> V = new List<GUITextureTile>();

			//Default Button Type
			if(cButtonType == ButtonType.standard)
			{
				GUITextureTile LeftTemp = UIUtils.GetTileTemplate();
				GUITextureTile RightTemp = UIUtils.GetTileTemplate();

				LeftTemp.TilePosLocal = new Rectangle(0, 0, UIGlobals.UITheme.ClipManager.tile_size, UIGlobals.UITheme.ClipManager.tile_size);
				LeftTemp.TileClipArea[0] = UIGlobals.UITheme.ClipManager.but_l;

				RightTemp.TilePosLocal = new Rectangle(cWidth - UIGlobals.UITheme.ClipManager.tile_size, 0, UIGlobals.UITheme.ClipManager.tile_size, UIGlobals.UITheme.ClipManager.tile_size);
				RightTemp.TileClipArea[0] = UIGlobals.UITheme.ClipManager.but_r;

				V.Add(LeftTemp);
				V.Add(RightTemp);

				//Will this overlap?
				int MidLength = cWidth - (UIGlobals.UITheme.ClipManager.tile_size * 2);
				// The gap between the caps is filled with whole tiles plus one trimmed tile. For
				// cWidth 100 and tile_size 32, MidLength is 36 and Repeats is 2. The tiles sit at
				// x 32 (width 32) and x 64 (width 4), meeting the right cap at 68. When MidLength
				// divides evenly, the last tile gets width 0.
				if(MidLength > 0)
				{
					int Repeats = (MidLength / UIGlobals.UITheme.ClipManager.tile_size) + 1;
					
					for(int i=0; i < Repeats; i++)
					{
						GUITextureTile CentreTemp = UIUtils.GetTileTemplate();
						CentreTemp.TilePosLocal = new Rectangle(UIGlobals.UITheme.ClipManager.tile_size + (UIGlobals.UITheme.ClipManager.tile_size * i), 0, UIGlobals.UITheme.ClipManager.tile_size, UIGlobals.UITheme.ClipManager.tile_size);
						CentreTemp.TileClipArea[0] = UIGlobals.UITheme.ClipManager.but_c;
						if(i == Repeats-1)
						{
							int OverlapLeft = MidLength % UIGlobals.UITheme.ClipManager.tile_size;
							// Both the source clip and the destination are narrowed, so the
							// remainder shows a cut piece of texture instead of a squeezed whole
							// tile.
							CentreTemp.TileClipArea[0].Width = OverlapLeft;
							CentreTemp.TilePosLocal.Width = OverlapLeft;
						}
						V.Add(CentreTemp);
					}
				}
				
				cTileCount = V.Count();
				RenderTiles = V.ToArray();
			}

			else if(cButtonType == ButtonType.num_scr_u || cButtonType == ButtonType.num_scr_d)
			{
				// Spinner arrows use one tile stretched over the whole control.
				cTileCount = 1;
				GUITextureTile singletile = UIUtils.GetTileTemplate();
				singletile.TilePosLocal = new Rectangle(0, 0, cWidth, cHeight);

				if(cButtonType == ButtonType.num_scr_u)
				{
					singletile.TileClipArea[0] = UIGlobals.UITheme.ClipManager.nums_up;
				} else
				{
					singletile.TileClipArea[0] = UIGlobals.UITheme.ClipManager.nums_down;
				}
				RenderTiles = new GUITextureTile[cTileCount];
				RenderTiles[0] = singletile;
			}

			else if(cButtonType != ButtonType.menu_head)
			{
				// Window and bar buttons store the default clip in slot 0 and the hover clip in
				// slot 1. A menu_head button matches no branch and keeps its existing RenderTiles
				// and cTileCount.
				cTileCount = 1;
				GUITextureTile singletile = UIUtils.GetTileTemplate();
				singletile.TilePosLocal = new Rectangle(0, 0, cWidth, cHeight);

				//These window controls will have 2 tiles, default and hover over
				switch(cButtonType)
				{
					case ButtonType.win_close:
						singletile.TileClipArea[0] = UIGlobals.UITheme.ClipManager.wbar_close_default;
						singletile.TileClipArea[1] = UIGlobals.UITheme.ClipManager.wbar_close_hover;
						break;
					case ButtonType.bar_close:
						singletile.TileClipArea[0] = UIGlobals.UITheme.ClipManager.top_close_default;
						singletile.TileClipArea[1] = UIGlobals.UITheme.ClipManager.top_close_hover;
						break;

					case ButtonType.bar_min:
						singletile.TileClipArea[0] = UIGlobals.UITheme.ClipManager.top_minimize_default;
						singletile.TileClipArea[1] = UIGlobals.UITheme.ClipManager.top_minimize_hover;
						break;

					default:
						// A type without a clip pair stops generation with an exception instead of
						// drawing an empty tile.
						throw new Exception("Unable to generate button texture clips for " + cButtonType.ToString());
				}

				RenderTiles = new GUITextureTile[cTileCount];
				// Entry 1 of RTileModeIndices is pointed at clip slot 1, where the hover clip was
				// stored.
				RTileModeIndices[1] = 1;
				RenderTiles[0] = singletile;
			}

			// Rebuilds the overlay from the new tiles, without children, before the base class
			// completes generation.
			RenderTiles_Update(false);
			base.RenderTiles_Generate();
		}

		public override void RenderTiles_Update(bool IncChildren = true)
		{
			base.RenderTiles_Update(IncChildren);

			//Generate mouse hover and 'active flash' texture clip area
			Calculate_ActiveOverlay();
		}

		public override void Update(GameTime gTime)
		{
			if(FlashWorking)
			{
				// When flashing has been switched off, the cycle stops only at a boundary value.
				// Otherwise the fade moves by the frame time and bounces between the limits. At
				// about 16 ms per frame, each 500 ms half-cycle takes around 31 frames, and a fade
				// of 250 gives LightGreen at half strength.
				if((!enableFlash) && (Active_FadeTime == 0 || Active_FadeTime == Active_FadeMax))
				{
					//stop existing flash.
					FlashWorking = false;
				} else
				{
					if(FlashUp)
					{
						Update_FadeIn((float)gTime.ElapsedGameTime.TotalMilliseconds);
					} else
					{
						Update_FadeOut((float)gTime.ElapsedGameTime.TotalMilliseconds);
					}
					FadeColour = Color.LightGreen * (Active_FadeTime / Active_FadeMax);
				}
			} else
			{
				//Flash remaining, fade it out!
				if(Active_FadeTime > 0)
				{
					// After the cycle stops, any leftover fade drains to 0 within 500 ms.
					Update_FadeOut((float)gTime.ElapsedGameTime.TotalMilliseconds);
					FadeColour = Color.LightGreen * (Active_FadeTime / Active_FadeMax);
				}
			}

			base.Update(gTime);
		}

		private void Update_FadeOut(float millisec)
		{
			Active_FadeTime -= millisec;

			// Overshoot is clamped to 0 and the direction flips, so a running flash starts rising
			// again.
			if(Active_FadeTime < 0)
			{
				Active_FadeTime = 0;
				FlashUp = true;
			}
		}

		private void Update_FadeIn(float millisec)
		{
			Active_FadeTime += millisec;

			// Overshoot is clamped to the maximum and the direction flips to falling.
			if(Active_FadeTime > Active_FadeMax)
			{
				Active_FadeTime = Active_FadeMax;
				FlashUp = false;
			}
		}

		public override bool InputTest_Click(Point MousePos, bool ButtonLeft, bool ButtonUp)
		{
			if(base.InputTest_Click(MousePos, ButtonLeft, ButtonUp))
			{
				// Setting EnableFlash to false resets the fade to 0 through the setter, so the
				// maximum is written afterwards. Update then ends any cycle at once, and the
				// overlay fades from full strength to nothing, whether or not a flash was running.
				if(ButtonUp)
				{
					//Stop starting any more flashes
					if(EnableFlash)
					{
						EnableFlash = false;
					}
					//Stop playing any current flashes
					Active_FadeTime = Active_FadeMax;
				}
				return true;
			} else
			{
				return false;
			}
		}

		private void Calculate_ActiveOverlay()
		{
			if(cTileCount > 0)
			{
				// Each tile's clip array is cloned too. TilePosAbs is the local rectangle shifted
				// by cAbsLeft and cAbsTop.
				Active_RenderOverlay = (GUITextureTile[])RenderTiles.Clone();

				for(int i=0; i < cTileCount; i++)
				{
					Active_RenderOverlay[i].TileClipArea = (Rectangle[])RenderTiles[i].TileClipArea.Clone();
					Active_RenderOverlay[i].TilePosAbs = Active_RenderOverlay[i].TilePosLocal;
					Active_RenderOverlay[i].TilePosAbs.X += cAbsLeft;
					Active_RenderOverlay[i].TilePosAbs.Y += cAbsTop;
				}
			}
			
		}

		public override void Draw()
		{
			if(cVisible)
			{
				Draw_Background();

				//Fading material!
				if(Active_FadeTime > 0 || FlashWorking)
				{
					// The overlay goes after the background and before the text, so the text sits
					// on top of the tint. The null check covers a button that has never had a
					// tile.
					if(Active_RenderOverlay != null)
					{
						Draw_ActiveFader();
					}
				}

				Draw_Text();

				Draw_Children();
			}
		}

		private void Draw_ActiveFader()
		{
			for(int i=0; i < cTileCount; i++)
			{
				// Only clip slot 0 is drawn, so hover-capable buttons flash with their default
				// image.
				UIGlobals.SpriteBatchAlpha.Draw(UIGlobals.UITheme.Texture_GUI.GetTexture, Active_RenderOverlay[i].TilePosAbs, Active_RenderOverlay[i].TileClipArea[0], FadeColour);
			}
		}
	}
}
