/*
 * Edits multi-line text held in a single wrapping label, with a character-index cursor and a drawn
 * caret. Keyboard input is turned into strings and passed to InsertString, which enforces
 * MaxLength and returns how far the caret should move. Cursor_Move then applies that move, and
 * GetCursorPosition turns the index into pixel coordinates. Mouse clicks go the other way:
 * ClickedTextIndex maps a point to an index. As in the other text controls, content is painted
 * into a cached render target only when RedrawNeeded is set. AddedToParent creates both the label
 * and the scroll bar, so it must run before any text is set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Galaxy.Viewer.GUI.Controls
{
	public class GUI_TextMultiEdit : UIControl
	{
		#region GUI Controls

		private RenderTarget2D RenderTarget;
		private Vector2 RT_Position;
		private Rectangle RT_ClipArea;

		private bool RedrawNeeded;
		private readonly bool RenderBackground;

		#endregion

		#region Private Variables

		private GUI_ScrollBar ScrollBar;
		/// <summary>
		/// Index in the text before which the next character is inserted, from 0 up to the text
		/// length.
		/// </summary>
		private int CursorPos;
		private Rectangle CarrotClip;
		/// <summary>
		/// Caret rectangle, 2 by 16 px, whose location is moved to the pixel position of CursorPos.
		/// </summary>
		private Rectangle CarrotAbsPos;
		private const int row_height = 22;

		private GUI_Label TextData;
		public bool ReadOnly;
		public int MaxLength;
		private readonly int Margin;

		#endregion

		#region GUI_TextMultiEdit: Properties

		public override string cText
		{
			get => TextData.cText;
			// Setting the text from outside resets the cursor to the start.
			set => SetText(value, true);
		}

		#endregion

		#region GUI_TextMultiEdit: Constructors

		public GUI_TextMultiEdit(bool RenderBG) : base(string.Empty)
		{
			RenderBackground = RenderBG;

			cRTContainer = true;
			cAcceptKeyboard = true;
			MaxLength = 1000;
			Margin = 10;

			CarrotClip = UIGlobals.UITheme.ClipManager.txt_carrot;
			CarrotAbsPos = new Rectangle(Point.Zero, new Point(2, 16));
		}

		public override void AddedToParent()
		{
			ScrollBar = new GUI_ScrollBar(Event_VScroll, 20);
			Controls_AddChild(ScrollBar);

			TextData = new GUI_Label(string.Empty)
			{
				cEnableTextWrap = true,
				cTextVAlign = UICVerticalAlign.Top,
				cTextOffset = new Vector2(0, 0)
			};
			TextData.SetAnchorTop(Margin, row_height);
			// The label keeps a 10 px margin on the top, left and right.
			TextData.SetAnchorLeftRight(Margin, Margin);
			Controls_AddChild(TextData);
		}

		public override void CalculateRenderArea(bool IncChildren = true)
		{
			int OldWidth = cWidth;
			int OldHeight = cHeight;

			base.CalculateRenderArea(IncChildren);

			RT_Position = new Vector2(cAbsLeft, cAbsTop);
			RT_ClipArea = new Rectangle(0, 0, cWidth, cHeight);

			// Reapplying the current text refreshes the label height and scroll range for the new
			// size without moving the cursor.
			SetText(TextData.cText, false);

			if (RenderTarget == null || OldWidth != cWidth || OldHeight != cHeight)
			{
				RenderTarget?.Dispose();
				RenderTarget = new RenderTarget2D(UIGlobals.SpriteBatchAlpha.GraphicsDevice, cWidth, cHeight);
			}
		}

		public override void RenderTiles_Generate()
		{
			if (RenderBackground)
				RenderTiles_Default(false);

			base.RenderTiles_Generate();
		}

		#endregion

		#region GUI_TextMultiEdit: Methods

		private void Event_VScroll(IUIControl source)
		{
			// After scrolling, the caret position is recomputed from the label's new line offsets.
			TextData.cOffsetScrollY = ScrollBar.ScrollOffset;

			var Position = GetCursorPosition(CursorPos);
			CarrotAbsPos.Location = Position.ToPoint();
			RedrawNeeded = true;
		}

		public void SetText(string textData, bool cursorReset)
		{
			TextData.cText = textData;
			// Height is the wrapped line count times 22 plus 20, e.g. 5 lines give 130. With a 100
			// px control the scroll range becomes 30; a negative value means the text fits.
			TextData.cHeight = (TextData.LineWrapCount * row_height) + 20;
			ScrollBar.ScrMax = TextData.cHeight - cHeight;
			if (cursorReset)
			{
				// On reset the caret goes to the label's text offset and the index to 0.
				CursorPos = 0;
				var Position = TextData.cTextOffset;
				CarrotAbsPos.Location = Position.ToPoint();
			}

			RedrawNeeded = true;
		}

		#endregion

		#region GUI_TextMultiEdit: Keyboard input

		public override void Input_Keyboard(Keys KeyValue, Enum_CharType enKeyType)
		{
			// Disabled, read-only or hidden controls ignore every key.
			if (!cEnabled || ReadOnly || !cVisible)
				return;

			// Number of characters the caret should move. Each branch sets it, and it is applied
			// once at the end.
			int CarrotMove = 0;

			if (enKeyType == Enum_CharType.Alpha)
			{
				// Ctrl+V pastes. Otherwise Shift or Caps Lock keeps the upper-case key name, and
				// anything else lowers it.
				if (KeyValue == Keys.V && UIGlobals.KeyCtrl)
					CarrotMove = GetClipboard();
				else if (UIGlobals.KeyShift || UIGlobals.KeyCapsLock)
					CarrotMove = InsertString(KeyValue.ToString());
				else
					CarrotMove = InsertString(KeyValue.ToString().ToLower());
			}
			else if (enKeyType == Enum_CharType.Numeric)
			{
				var kv = KeyValue.ToString();

				if (!UIGlobals.KeyShift)
					CarrotMove = InsertString(kv.Substring(kv.Length - 1, 1));
				else
					switch(kv)
					{
						case "D0":
							CarrotMove = InsertString(")");
							break;

						case "D1":
							CarrotMove = InsertString("!");
							break;

						case "D2":
						case "D3":
							// These two shifted digits come from KeyMap instead of a fixed symbol.
							CarrotMove = InsertString(UIGlobals.KeyMap.KeyMappedKey(KeyValue, false));
							break;

						case "D4":
							CarrotMove = InsertString("$");
							break;

						case "D5":
							CarrotMove = InsertString("%");
							break;

						case "D6":
							CarrotMove = InsertString("^");
							break;

						case "D7":
							CarrotMove = InsertString("&");
							break;

						case "D8":
							CarrotMove = InsertString("*");
							break;

						case "D9":
							CarrotMove = InsertString("(");
							break;
					}
			}
			else // non-alpha-numeric key
			{
				switch (KeyValue)
				{
					case Keys.Back: // BACKSPACE
						if (CursorPos > 0)
						{
							// Removes the character before the cursor, then steps the caret back
							// one.
							SetText(TextData.cText.Remove(CursorPos - 1, 1), false);
							CarrotMove = -1;
						}
						break;

					case Keys.Delete:
						if (CursorPos < TextData.cText.Length)
						{
							SetText(TextData.cText.Remove(CursorPos, 1), false);
							CarrotMove = 0;
							// Cursor_Move(0) keeps the index but recomputes the caret's pixel
							// position, because removing text can rewrap the lines.
							Cursor_Move(0);
						}
						break;

					case Keys.Space:
						CarrotMove = InsertString(" ");
						break;

					case Keys.Left:
						CarrotMove = -1;
						break;

					case Keys.Right:
						CarrotMove = 1;
						break;

					case Keys.OemQuestion:
						if(UIGlobals.KeyShift)
							CarrotMove = InsertString("?");
						else
							CarrotMove = InsertString("/");
						break;

					case Keys.OemPeriod:
						if(UIGlobals.KeyShift)
							CarrotMove = InsertString(">");
						else
							CarrotMove = InsertString(".");
						break;

					case Keys.OemComma:
						if(UIGlobals.KeyShift)
							CarrotMove = InsertString("<");
						else
							CarrotMove = InsertString(",");
						break;

					case Keys.OemSemicolon:
						if(UIGlobals.KeyShift)
							CarrotMove = InsertString(":");
						else
							CarrotMove = InsertString(";");
						break;

					case Keys.OemOpenBrackets:
						if(UIGlobals.KeyShift)
							CarrotMove = InsertString("{");
						else
							CarrotMove = InsertString("[");
						break;

					case Keys.OemCloseBrackets:
						if(UIGlobals.KeyShift)
							CarrotMove = InsertString("}");
						else
							CarrotMove = InsertString("]");
						break;

					case Keys.OemPlus:
						if(UIGlobals.KeyShift)
							CarrotMove = InsertString("+");
						else
							CarrotMove = InsertString("=");
						break;

					case Keys.OemMinus:
						if(UIGlobals.KeyShift)
							CarrotMove = InsertString("_");
						else
							CarrotMove = InsertString("-");
						break;

					case Keys.OemQuotes:
						if(UIGlobals.KeyShift)
							CarrotMove = InsertString(UIGlobals.KeyMap. KeyMappedKey(KeyValue, true));
						else
							CarrotMove = InsertString("'");
						break;

					case Keys.OemTilde:
					case Keys.OemBackslash:
						if(UIGlobals.KeyShift)
							CarrotMove = InsertString(UIGlobals.KeyMap. KeyMappedKey(KeyValue, true));
						else
							CarrotMove = InsertString("`");
						break;

					case Keys.OemPipe: // backslash
						if(UIGlobals.KeyShift)
							CarrotMove = InsertString("|");
						else
							CarrotMove = InsertString("\\");
						break;

					case Keys.Enter:
						// Enter raises Event_OnReturn and returns before any caret move; no
						// newline is inserted.
						Event_OnReturn?.Invoke(this);
						return;

					default:
						break;

				}
			}

			if (UIGlobals.KeyCtrl && UIGlobals.KeyShift)
				CarrotMove += InsertString(KeyValue.ToString());

			// A zero move leaves the caret untouched.
			if (CarrotMove != 0)
				Cursor_Move(CarrotMove);
		}

		private int InsertString(string text)
		{
			// A normal insert needs the combined length to stay below MaxLength. For example, with
			// a limit of 1000, text of length 999 rejects a single typed character and returns 0.
			if (TextData.cText.Length + text.Length < MaxLength)
			{
				SetText(TextData.cText.Insert(CursorPos, text), false);
				return text.Length;
			}

			// Paste operation over max-length
			if (text.Length > 1)
			{
				// A multi-character insert that is too long is cut to the remaining room. For
				// example, pasting 10 characters into 995 inserts 5 and moves the caret 5.
				var Len = MaxLength - TextData.cText.Length;
				text = text.Substring(0, Len);
				SetText(TextData.cText.Insert(CursorPos, text), false);

				return Len;
			}

			return 0;
		}

		public override bool InputTest_Hover(Point MousePos)
		{
			if (ScrollBar.IsDragging)
			{
				ForceChildHoverOff();
				cHover = ScrollBar.InputTest_Hover(MousePos);
				return cHover || cHoverChildCount > 0;
			}

			return base.InputTest_Hover(MousePos);
		}

		public override bool InputTest_Click(Point mousePos, bool ButtonLeft, bool ButtonUp)
		{
			// The base test decides whether the click hit this control. The caret only moves on
			// button release, and a -1 result leaves it where it was.
			if (base.InputTest_Click(mousePos, ButtonLeft, ButtonUp))
			{
				if (ButtonUp)
				{
					var newCarrotPos = ClickedTextIndex(mousePos, out var Position);
					if (newCarrotPos > -1)
					{
						CursorPos = newCarrotPos;
						CarrotAbsPos.Location = Position.ToPoint();
						RedrawNeeded = true;
					}
				}

				return true;
			}

			return false;
		}

		private int GetClipboard()
		{
			return InsertString(UIGlobals.Clipboard.GetText());
		}

		private void Cursor_Move(int charCount)
		{
			// A move that would pass either end is dropped entirely rather than clamped. For
			// example, with the cursor at 3 in a 4-character text, a move of +2 is ignored.
			if ((CursorPos + charCount > TextData.cText.Length) | (CursorPos + charCount < 0))
				return;

			CursorPos += charCount;
			var Position = GetCursorPosition(CursorPos);
			CarrotAbsPos.Location = Position.ToPoint();

			RedrawNeeded = true;
		}

		public int ClickedTextIndex(Point mousePos, out Vector2 coords)
		{
			// Works in control-local coordinates. The rightmost 18 px belong to the scroll bar.
			mousePos.X -= cAbsLeft;
			mousePos.Y -= cAbsTop;

			if (mousePos.X > cWidth - 18) // reject if the scrollbar was clicked on
			{
				coords = Vector2.Zero;
				return -1;
			}

			float y = mousePos.Y + Margin;
			float x = mousePos.X - Margin;

			// Row height is taken from the gap between the first two wrapped lines when there are
			// at least two, otherwise from the font's line spacing plus 3.
			float lineSpacing = TextData.cFont.GetFont.LineSpacing + 3;
			if (TextData.TextLines.Length > 1)
				lineSpacing = TextData.TextLines[1].Offset.Y - TextData.TextLines[0].Offset.Y + 1;

			foreach (var Line in TextData.TextLines)
			{
				if (!(y > Line.Offset.Y) || !(y < Line.Offset.Y + lineSpacing))
					continue; // skip to next line until the correct line is found

				// A click past the end of a line puts the caret at the end of that line.
				var lineWidth = TextData.cFont.GetFont.MeasureString(Line.Text).X;
				if (x > lineWidth)
				{
					coords = new Vector2(Line.Offset.X + lineWidth, Line.Offset.Y);
					return Line.StartIndex + Line.Text.Length;
				}

				var subSection = Line.Text;
				// Grows the prefix one character at a time and stops at the first prefix wider
				// than the click. For example, with widths 0, 7, 14 and x = 10, it returns index
				// 2.
				for (var c = 0; c <= Line.Text.Length; c++)
				{
					subSection = Line.Text.Substring(0, c);
					lineWidth = TextData.cFont.GetFont.MeasureString(subSection).X;
					if (!(lineWidth > x))
						continue;

					coords = new Vector2(Line.Offset.X + lineWidth, Line.Offset.Y);
					return Line.StartIndex + c;
				}
			}

			// A click that matches no line places the caret after the last character.
			var lastLine = TextData.TextLines[TextData.TextLines.Length - 1];
			var lastLineWidth = TextData.cFont.GetFont.MeasureString(lastLine.Text).X;
			coords = new Vector2(lastLine.Offset.X + lastLineWidth, lastLine.Offset.Y);
			return cText.Length;
		}

		public Vector2 GetCursorPosition(int cursorPos)
		{
			// Index 0 maps straight to the top-left margin, and the end of the text maps to just
			// after the last line.
			if (cursorPos == 0)
				return new Vector2(Margin, Margin);
			if (cursorPos == cText.Length)
			{
				var lastLine = TextData.TextLines[TextData.TextLines.Length - 1];
				var lastLineWidth = TextData.cFont.GetFont.MeasureString(lastLine.Text).X;
				return new Vector2(lastLine.Offset.X + lastLineWidth, lastLine.Offset.Y);
			}

			foreach (var Line in TextData.TextLines)
			{
				// An index that falls on the boundary between two lines matches the earlier line,
				// so the caret sits at its end.
				if (!(cursorPos >= Line.StartIndex) || !(cursorPos <= Line.StartIndex + Line.Text.Length))
					continue;
				var subSection = Line.Text.Substring(0, cursorPos - Line.StartIndex);
				var subWidth = TextData.cFont.GetFont.MeasureString(subSection).X;
				return new Vector2(Line.Offset.X + subWidth, Line.Offset.Y);
			}

			// Returned only when no line contains the index.
			return Vector2.Zero;
		}

		#endregion

		#region GUI_TextMultiEdit: Draw/Input

		public override void Draw()
		{
			if (cVisible)
			{
				Draw_Background();
				UIGlobals.SpriteBatchText.Draw(RenderTarget, RT_Position, RT_ClipArea, Color.White);
				ScrollBar.Draw();
			}
		}

		public override void DrawRenderTargets()
		{
			if (cVisible && RedrawNeeded)
			{
				RedrawNeeded = false;
				UIGlobals.SpriteBatch_End();

				UIGlobals.GFXDivice.SetRenderTarget(RenderTarget);
				UIGlobals.GFXDivice.Clear(Color.Transparent);
				UIGlobals.SpriteBatch_Begin();

				if (TextData.cAbsBottom > 0 && TextData.cAbsTop < cHeight)
					TextData.Draw();

				// The caret is painted only while the parent window has input focus and this
				// control holds it.
				if (cParentWindow.WinHasInputFocus && cParentWindow.WinInputFocus == this) // Carrot
					UIGlobals.SpriteBatchAlpha.Draw(UIGlobals.UITheme.Texture_GUI.GetTexture, CarrotAbsPos, CarrotClip, Color.White);

				UIGlobals.SpriteBatch_End();
				UIGlobals.GFXDivice.SetRenderTarget(null);
				UIGlobals.SpriteBatch_Begin();
			}
		}

		#endregion
	}
}
