/*
 * Single-line text input control: keys are turned into characters by Input_Keyboard and inserted
 * at CursorPos by InsertString, which returns how many characters went in so Cursor_Move can shift
 * the caret by that amount. Cursor_Move calls Cursor_Measure, which first runs
 * CalculateVisibleText to choose the slice of text [clip_pos_start, clip_pos_end) that fits the
 * control width, then places the caret rectangle after the measured prefix of that slice.
 * CalculateRenderArea refreshes the absolute text origin that both caret placement and mouse
 * clicks measure from. Draw renders the tiled background, the caret while this box holds its
 * window's input focus, and either the clipped text or the placeholder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Galaxy.Viewer.GUI.Controls
{
	/// <summary>
	/// GUI Control: Text Box
	/// </summary>
	public class GUI_TextBox : UIControl
	{
		#region Control Variables

		/// <summary>
		/// Screen origin of the text, the control's absolute top-left plus cTextOffset; recomputed
		/// in CalculateRenderArea and used for drawing, caret placement and click hit-testing.
		/// </summary>
		private Vector2 AbsTextPos;
		
		/// <summary>
		/// Caret index into con_text, from 0 to the text length; changed only through Cursor_Move,
		/// which refuses moves past either end.
		/// </summary>
		private int CursorPos;
		/// <summary>
		/// Half-open range of con_text currently shown; clip_text holds that substring and is what
		/// Draw_Text renders.
		/// </summary>
		private int clip_pos_start;
		private int clip_pos_end;
		/// <summary>
		/// Pixels reserved when testing whether text fits the width, and subtracted from the click
		/// position before measuring.
		/// </summary>
		private int clip_padding = 10;
		private string clip_text;
		
		/// <summary>
		/// Source rectangle of the caret in the GUI texture; CarrotAbsPos is its 2x16 destination,
		/// and a Location of Point.Zero tells CalculateRenderArea the caret has never been placed.
		/// </summary>
		private Rectangle CarrotClip;
		private Rectangle CarrotAbsPos;

		/// <summary>
		/// Upper bound on text length, enforced by the cText setter (truncation) and by
		/// InsertString.
		/// </summary>
		public int MaxLength;

		/// <summary>
		/// When set, letters, shifted digits and most punctuation are refused, only one period is
		/// allowed, and empty text is replaced by "0".
		/// </summary>
		public bool NumericOnly;

		public string PlaceholderText;

		private Color PlaceholderTextColour;

		public bool ReadOnly;

		#endregion

		#region Control Properties

		/// <summary>
		/// Setter normalises the value, truncates to MaxLength, then moves the caret to the end:
		/// e.g. MaxLength 5, value "abcdefg", CursorPos 0 gives "abcde" and a move of 5 - 0, so
		/// CursorPos 5. The relative move length - CursorPos always lands on the end, even when the
		/// old CursorPos was past the new length.
		/// </summary>
		public override string cText {
			get {
				return con_text;
			}
			set {
				if (con_text != value) {
					con_text = value;
					if (NumericOnly) {
						if (string.IsNullOrWhiteSpace(con_text)) {
							con_text = "0";
						}
					}

					if (con_text.Length > MaxLength) {
						con_text = con_text.Substring(0, MaxLength);
					}
					Cursor_Move(con_text.Length - CursorPos);
				}
			}
		}

		#endregion

		#region Control Constructor

		public GUI_TextBox() : this(string.Empty)
		{			
		}


		public GUI_TextBox(string strText) : base(strText)
		{
			// Text is drawn 5 pixels right and 10 pixels down from the control's top-left.
			this.cTextOffset = new Vector2(5, 10);
			this.cAcceptKeyboard = true;

			this.MaxLength = 255;

			//Cutout the carrot clip - we will render this ourself - the location of this is set in Cursor_Move() below
			//Carrot texture is 2x16 pixels.
			this.CarrotClip = UIGlobals.UITheme.ClipManager.txt_carrot;
			this.CarrotAbsPos = new Rectangle(Point.Zero, new Point(2, 16));

			this.SetTextColour(UITileType.Default, new Color(0.9F, 0.9F, 0.9F));
			this.SetTextColour(UITileType.Hover, new Color(0.9F, 0.9F, 0.9F));
			this.SetTextColour(UITileType.Disabled, new Color(0.7F, 0.7F, 0.7F));
			this.SetTextColour(UITileType.Selected, new Color(0.9F, 0.9F, 0.9F));

			this.PlaceholderTextColour = new Color(0.7F, 0.7F, 0.7F);
			this.PlaceholderText = string.Empty;
		}

		#endregion

		#region Control Methods

		public GUI_Label GenerateLabel(string strText)
		{
			GUI_Label lbl = new GUI_Label(strText);
			
			// Label shares the box's vertical anchor and height so it sits on the same row.
			if (this.cAnchorBottom) {
				lbl.SetAnchorBottom(this.cBottom, this.cHeight);
			}
			else {
				lbl.SetAnchorTop(this.cTop, this.cHeight);
			}

			int lblWidth = UIUtils.CalculateTextWidth(lbl.cFont.GetFont, lbl.cText);

			// Right-only anchoring offsets the label's right anchor by the box width plus a 5
			// pixel gap; otherwise the label ends 5 pixels left of the box, e.g. cLeft 100 and
			// label width 40 give a label left of 55.
			if (this.cAnchorRight && !this.cAnchorLeft)
			{
				lbl.SetAnchorRight(this.cRight - this.cWidth - 5, lblWidth);
			} else {
				lbl.SetAnchorLeft(this.cLeft - lblWidth - 5, lblWidth);
			}

			return lbl;
		}

		/// <summary>
		/// Builds left and right caps plus middle tiles: with tile_size 32 and cWidth 100,
		/// MiddleSpace is 36, giving two middle tiles at x 32 (width 32) and x 64 (width 36 % 32 =
		/// 4), which ends at 68 where the right cap starts.
		/// </summary>
		public override void RenderTiles_Generate()
		{
			List<GUITextureTile> tileList = new List<GUITextureTile>();

			GUITextureTile tileLeft = UIUtils.GetTileTemplate();
			GUITextureTile tileRight= UIUtils.GetTileTemplate();

			//Using left and right touching edges so tile splits are not visible (when full clickable product edges...)
			tileLeft.TilePosLocal = new Rectangle(0, 0, UIGlobals.UITheme.ClipManager.tile_size, UIGlobals.UITheme.ClipManager.tile_size);
			tileLeft.TileClipArea[0] = UIGlobals.UITheme.ClipManager.txt_l;

			tileRight.TilePosLocal = new Rectangle(this.cWidth - UIGlobals.UITheme.ClipManager.tile_size, 0, UIGlobals.UITheme.ClipManager.tile_size, UIGlobals.UITheme.ClipManager.tile_size);
			tileRight.TileClipArea[0] = UIGlobals.UITheme.ClipManager.txt_r;

			//Add tiles to list...
			tileList.Add(tileLeft);
			tileList.Add(tileRight);

			//Produce the middle section for the button (just tile it left to right until we have no height left to fill) - some button surface/border pixels will still be out of
			//sight due to any width's possible - but this should be the only pixels 'lost'...
			int MiddleSpace = this.cWidth - (UIGlobals.UITheme.ClipManager.tile_size * 2);

			// When cWidth is at most two tiles, no middle tiles are made and only the caps are
			// drawn.
			if (MiddleSpace > 0)
			{
				int MidWidth = MiddleSpace / UIGlobals.UITheme.ClipManager.tile_size;

				//Value we actually need for the loop
				MidWidth = MidWidth + 1;

				for (int i = 0; i < MidWidth; i++)
				{
					GUITextureTile tileMid = UIUtils.GetTileTemplate();
					tileMid.TilePosLocal = new Rectangle(UIGlobals.UITheme.ClipManager.tile_size + (UIGlobals.UITheme.ClipManager.tile_size * i), 0, UIGlobals.UITheme.ClipManager.tile_size, UIGlobals.UITheme.ClipManager.tile_size);
					tileMid.TileClipArea[0] = UIGlobals.UITheme.ClipManager.txt_c;
					// The last middle tile is cut to the leftover width; when MiddleSpace is an
					// exact multiple of tile_size this width is 0.
					if (i == (MidWidth - 1))
					{
						int scaleAmount = MiddleSpace % UIGlobals.UITheme.ClipManager.tile_size;

						tileMid.TileClipArea[0].Width = scaleAmount;
						tileMid.TilePosLocal.Width = scaleAmount;
					}
					tileList.Add(tileMid);
				}
			}

			this.RenderTiles = tileList.ToArray();
			this.cTileCount = tileList.Count();

			this.RenderTiles_Update(false);
		} //Function End

		public override void CalculateRenderArea(bool IncChildren = true)
		{
			// Height is forced to 32 before the base class computes absolute bounds.
			this.cHeight = 32;
			base.CalculateRenderArea(IncChildren);

			AbsTextPos = new Vector2(this.cAbsLeft, this.cAbsTop) + this.cTextOffset;
			// An unplaced caret is moved to the end of the text; otherwise only re-measured,
			// because AbsTextPos may have changed.
			if (CarrotAbsPos.Location == Point.Zero) {
				Cursor_Move(con_text.Length - CursorPos);
			} else {
				Cursor_Measure();
			}
		} //Function End

		/// <summary>
		/// Left empty so the base class does not reposition text; AbsTextPos from cTextOffset is
		/// used instead.
		/// </summary>
		protected override void CalculateTextPosition()
		{
			//Don't manipulate this - the calculation for the button takes into account the tiles too (which the text clipping area does not need to consider) - text should be left aligned if exceeds button clip)
		}

		#endregion

		#region Input Methods

		public override void Input_Keyboard(Keys KeyValue, Enum_CharType enKeyType)
		{
			// Hidden, disabled or read-only boxes ignore all keys.
			if (this.cVisible && this.cEnabled && !this.ReadOnly)
			{
				int CursorMove = 0;

				if (enKeyType == Enum_CharType.Alpha && !NumericOnly)
				{
					// Shift or Caps Lock inserts the key name as is (uppercase letter); Ctrl+V is
					// excluded here so it reaches the paste branch whether or not Shift is held.
					if ((UIGlobals.KeyShift || UIGlobals.KeyCapsLock) && !(KeyValue == Keys.V && UIGlobals.KeyCtrl))
					{
						CursorMove = this.InsertString(KeyValue.ToString());
					}
					else
					{
						if (KeyValue == Keys.V && UIGlobals.KeyCtrl)
						{
							CursorMove = this.GetClipboard();
						}
						else
						{
							CursorMove = InsertString(KeyValue.ToString().ToLower());
						}
					}
				}
				else if (enKeyType == Enum_CharType.Numeric)
				{
					// Digit key names such as D7 end in the digit, so the last character is
					// inserted.
					string keyName = KeyValue.ToString();
					if (!UIGlobals.KeyShift)
					{
						CursorMove = InsertString(keyName.Substring(keyName.Length - 1, 1));
					}
					else 
						if (!NumericOnly)
					{
						switch (keyName) {
							case "D0": 
								CursorMove = this.InsertString(")");
								break;
							case "D1": 
								CursorMove = this.InsertString("!");
								break;
							case "D2":
							case "D3":
								// These two shifted digits are looked up through KeyMap instead of
								// a fixed character.
								CursorMove = this.InsertString(UIGlobals.KeyMap.KeyMappedKey(KeyValue, false));
								break;
							case "D4": 
								CursorMove = this.InsertString("$");
								break;
							case "D5": 
								CursorMove = this.InsertString("%");
								break;
							case "D6": 
								CursorMove = this.InsertString("^");
								break;
							case "D7":
								CursorMove = this.InsertString("&");
								break;
							case "D8": 
								CursorMove = this.InsertString("*");
								break;
							case "D9": 
								CursorMove = this.InsertString("(");
								break;
						}
					}
				} 
				else {
					switch (KeyValue)
					{
						// Removes the character before the caret, then the -1 move re-measures the
						// visible text.
						case Keys.Back:
							if (this.CursorPos > 0)
							{
								this.con_text = this.con_text.Remove(CursorPos - 1, 1);
								CursorMove = -1;
							}
							break;
						// The caret stays put, so CursorMove is 0 and Cursor_Move is skipped;
						// CalculateVisibleText is called directly to refresh clip_text.
						case Keys.Delete:
							if (CursorPos < con_text.Length)
							{
								this.con_text = this.con_text.Remove(CursorPos, 1);
								CursorMove = 0;
								this.CalculateVisibleText();
							}
							break;
						case Keys.Space:
							if (!NumericOnly)
							{
								CursorMove = this.InsertString(" ");
							}
							break;
						// Arrow keys only move the caret; a move past either end is ignored by
						// Cursor_Move.
						case Keys.Left:
							CursorMove = -1;
							break;
						case Keys.Right:
							CursorMove = 1;
							break;
						case Keys.OemQuestion:
							if (!NumericOnly)
							{
								if (UIGlobals.KeyShift)
								{
									CursorMove = this.InsertString("?");
								}
								else
								{
									CursorMove = this.InsertString("/");
								}
							}
							break;
						case Keys.OemPeriod:
							if (UIGlobals.KeyShift)
							{
								if (!NumericOnly)
								{
									CursorMove = this.InsertString(">");
								}
							}
							else
							{
								// In numeric mode a period is accepted only if the text has none,
								// keeping a single decimal point.
								if (!NumericOnly || !this.con_text.Contains("."))
								{
									CursorMove = this.InsertString(".");
								}
							}
							break;
						case Keys.OemComma:
							if (!NumericOnly)
							{
								if (UIGlobals.KeyShift)
								{
									CursorMove = this.InsertString("<");
								}
								else
								{
									CursorMove = this.InsertString(",");
								}
							}
							break;
						case Keys.OemSemicolon:
							if (!NumericOnly)
							{
								if (UIGlobals.KeyShift)
								{
									CursorMove = this.InsertString(":");
								}
								else
								{
									CursorMove = this.InsertString(";");
								}
							}
							break;
						case Keys.OemOpenBrackets:
							if (!NumericOnly)
							{
								if (UIGlobals.KeyShift)
								{
									CursorMove = this.InsertString("{");
								}
								else
								{
									CursorMove = this.InsertString("[");
								}
							}
							break;
						case Keys.OemCloseBrackets:
							if (!NumericOnly)
							{
								if (UIGlobals.KeyShift)
								{
									CursorMove = this.InsertString("}");
								}
								else
								{
									CursorMove = this.InsertString("]");
								}
							}
							break;
						case Keys.OemPlus:
							if (!NumericOnly)
							{
								if (UIGlobals.KeyShift)
								{
									CursorMove = this.InsertString("+");
								}
								else
								{
									CursorMove = this.InsertString("=");
								}
							}
							break;
						case Keys.OemMinus:
							if (!NumericOnly)
							{
								if (UIGlobals.KeyShift)
								{
									CursorMove = this.InsertString("_");
								}
								else
								{
									CursorMove = this.InsertString("-");
								}
							}
							break;
						case Keys.OemQuotes:
							if (!NumericOnly)
							{
								if (UIGlobals.KeyShift)
								{
									CursorMove = this.InsertString(UIGlobals.KeyMap.KeyMappedKey(KeyValue, true));
								}
								else
								{
									CursorMove = this.InsertString("'");
								}
							}
							break;
						case Keys.OemTilde:
						case Keys.OemBackslash:
							if (!NumericOnly)
							{
								if (UIGlobals.KeyShift)
								{
									CursorMove = this.InsertString(UIGlobals.KeyMap.KeyMappedKey(KeyValue, true));
								}
								else
								{
									CursorMove = this.InsertString("`");
								}
							}
							break;
						case Keys.OemPipe:
							if (!NumericOnly)
							{
								if (UIGlobals.KeyShift)
								{
									CursorMove = this.InsertString("|");
								}
								else
								{
									CursorMove = this.InsertString("\\");
								}
							}
							break;
						// Return fires Event_OnReturn and exits early, skipping the numeric
						// fail-safe and caret move.
						case Keys.Enter:
							if (this.Event_OnReturn != null)
							{
								Event_OnReturn(this);
							}
							return;
					}

					//Fail safe
					if (this.NumericOnly && string.IsNullOrEmpty(this.con_text))
					{
						// Keeps a numeric box non-empty after Backspace or Delete, as the cText
						// setter does.
						con_text = "0";
					}
				}

				// Any non-zero move goes through Cursor_Move, which also recalculates clip_text
				// and the caret position.
				if (CursorMove != 0)
				{
					Cursor_Move(CursorMove);
				}
			}
		} //Function End

		public override bool InputTest_Click(Point MousePos, bool ButtonLeft, bool ButtonUp)
		{
			if (base.InputTest_Click(MousePos, ButtonLeft, ButtonUp))
			{
				//We can set the cursor position
				if (ButtonLeft && ButtonUp == false)
				{
					// Caret placement happens on button down; wPos is the click's X relative to
					// the text origin less clip_padding, and anything under 2 pixels puts the
					// caret at the first visible character.
					int wPos = MousePos.X - (int)AbsTextPos.X - clip_padding;

					if (wPos < 2)
					{
						Cursor_Move(clip_pos_start - CursorPos);
						return true;
					}

					//Horrid way of doing this - is there a simple way? - cannot easily measure inside a string - not sure how this in done in SpriteFont...
					for(int i = 1; i < clip_text.Length; i++)
					{						
						// Grows a prefix of clip_text until its measured width reaches the click,
						// then maps back into con_text: e.g. clip_pos_start 3 and a 2-character
						// prefix give CursorPos 5.
						if (UIUtils.CalculateTextWidth(cFont.GetFont, clip_text.Substring(0, i)) >= wPos)
						{
							Cursor_Move(clip_pos_start + i - CursorPos);
							return true;
						}
					}

					//Dude you must have clicked past the end of your text - just set cursor to end of the text
					Cursor_Move(con_text.Length - CursorPos);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns the number of characters inserted at the caret, which callers pass to
		/// Cursor_Move; text is inserted whole only if the result stays below MaxLength, a single
		/// character that would not is dropped (returns 0), and longer text is cut to fill up to
		/// MaxLength, e.g. MaxLength 10, length 7, pasting "abcde" inserts "abc" and returns 3.
		/// </summary>
		private int InsertString(string text)
		{
			if (this.con_text.Length + text.Length < this.MaxLength)
			{
				con_text = con_text.Insert(CursorPos, text);
				return text.Length;
			}
			else if (text.Length > 1)
			{
				int remain = this.MaxLength - this.cText.Length;

				text = text.Substring(0, remain);
				con_text = con_text.Insert(CursorPos, text);

				return remain;
			}
			else 
			{
				return 0;
			}
		}

		#endregion

		#region Cursor Methods

		/// <summary>
		/// Relative move; a move that would leave the range 0 to text length is discarded entirely,
		/// not clamped, e.g. CursorPos 3 on 5 characters with +4 does nothing.
		/// </summary>
		private void Cursor_Move(int CharCount)
		{
			if ((CursorPos + CharCount) > this.cText.Length || (CursorPos + CharCount) < 0)
			{
				return;
			}
			else
			{
				this.CursorPos = this.CursorPos + CharCount;
				Cursor_Measure();
			}
		} //Function End

		private void Cursor_Measure()
		{
			this.CalculateVisibleText();

			// The caret's X is the width of the visible characters between the window start and
			// the caret.
			int CarrotWidth = UIUtils.CalculateTextWidth(cFont.GetFont, this.clip_text.Substring(0, CursorPos - clip_pos_start));
			Point newPos = AbsTextPos.ToPoint();
			newPos.X = newPos.X + CarrotWidth;
			CarrotAbsPos.Location = newPos;
		} //Function End

		/// <summary>
		/// Generates the displayable text string __clip_text with __clip_pos_start and __clip_pos_end for the __cText contained in this control.
		/// </summary>
		/// <returns></returns>
		private void CalculateVisibleText()
		{
			// If the whole text plus padding fits, the window covers everything; otherwise it is
			// first widened to include the caret.
			int myUsedWidth = UIUtils.CalculateTextWidth(cFont.GetFont, this.cText) + clip_padding;

			if (myUsedWidth < this.cWidth)
			{
				clip_pos_start = 0;
				clip_pos_end = cText.Length;
				clip_text = cText;
				return;
			}
			
			if (this.CursorPos > clip_pos_end)
			{
				clip_pos_end = this.CursorPos;
			}
			if (this.CursorPos < clip_pos_start)
			{
				clip_pos_start = this.CursorPos;
			}

			// With the caret at the right edge, characters are dropped from the left until the
			// slice fits, so typing at the end scrolls the text; otherwise the start is kept and
			// characters are dropped from the right.
			if (CursorPos == clip_pos_end)
			{
				clip_pos_start = 0;
				while (myUsedWidth > this.cWidth)
				{
					myUsedWidth = clip_padding + UIUtils.CalculateTextWidth(cFont.GetFont, this.cText.Substring(clip_pos_start, clip_pos_end - clip_pos_start));

					if (myUsedWidth > this.cWidth)
					{
						clip_pos_start++;
					}
				}
			}
			else 
			{
				clip_pos_end = this.cText.Length;
				while (myUsedWidth > this.cWidth)
				{
					myUsedWidth = clip_padding + UIUtils.CalculateTextWidth(cFont.GetFont, this.cText.Substring(clip_pos_start, clip_pos_end - clip_pos_start));

					if (myUsedWidth > this.cWidth)
					{
						clip_pos_end--;
					}
				}
			}

			clip_text = this.cText.Substring(clip_pos_start, clip_pos_end - clip_pos_start);
		} //Function End

		/// <summary>
		/// Does what is says on the tin!
		/// </summary>
		private int GetClipboard()
		{
			// Newlines (the platform's NewLine sequence) become spaces, and the text passes
			// through InsertString so MaxLength still holds.
			string clipText = UIGlobals.Clipboard.GetText();
			clipText = clipText.Replace(System.Environment.NewLine, " "); //Get rid of any return returns
			return InsertString(clipText);
		}

		#endregion

		#region Draw Methods

		public override void Draw()
		{
			if (this.cVisible)
			{

                Draw_Background();

                //YES - This is correct (Draw_Text()) we draw the text for this button
                //Draw Carrot Only if selected...
                if (this.cParentWindow.WinHasInputFocus && this.cParentWindow.WinInputFocus == this) {
					// The caret is drawn only when the parent window has input focus and this box
					// is its focus target.
					UIGlobals.SpriteBatchAlpha.Draw(UIGlobals.UITheme.Texture_GUI.GetTexture, CarrotAbsPos, CarrotClip, Color.White);
				}

                Draw_Text();
			}
		}

		protected override void Draw_Text()
		{
			// Only the clipped slice is drawn; the placeholder appears when the text is empty and
			// the box is not the focus target.
			if (cText != string.Empty)
			{
				UIGlobals.SpriteBatchText.DrawString(cFont.GetFont, this.clip_text, AbsTextPos, cColour_Text[RTileColourMode]);
			}
			else if (PlaceholderText != string.Empty)
			{
				if (cParentWindow.WinInputFocus != this)
				{
					UIGlobals.SpriteBatchText.DrawString(cFont.GetFont, PlaceholderText, AbsTextPos, PlaceholderTextColour);
				}
			}
		}

		#endregion
	}
}
