/*
 * Shows a scrolling column of header/body text rows, where each row is a pair of labels added as
 * child controls. Update_LineWrap stacks the rows vertically, sets the header column width and the
 * scroll range. Rows are painted into an offscreen render target only when RedrawNeeded is set,
 * and Draw then copies that cached image to the screen. Rows are usually built with CreateTextLine
 * and passed in through Data_AddLine. The scroll bar only exists after AddedToParent has run.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Galaxy.Common.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Galaxy.Viewer.GUI.Controls
{
	public class GUI_TextMulti : UIControl
	{
		#region GUI Controls

		/// <summary>
		/// Offscreen surface that holds the painted rows. It matches the control's size and is
		/// copied to RT_Position, clipped by RT_ClipArea.
		/// </summary>
		private RenderTarget2D RenderTarget;
		private Vector2 RT_Position;
		private Rectangle RT_ClipArea;

		/// <summary>
		/// Set by any layout or scroll change. DrawRenderTargets repaints the surface only while
		/// this is true, then clears it.
		/// </summary>
		private bool RedrawNeeded;
		private readonly bool RenderBackground;

		#endregion

		#region Private Variables

		/// <summary>
		/// Y at which the next row would start: 10 plus the sum of all row heights. Update_LineWrap
		/// recomputes it from scratch.
		/// </summary>
		private int NextLine_Y;
		private const int row_height = 22;
		private const int TopMarginDefault = 10;
		/// <summary>
		/// Header column width. It starts at the constructor value and only grows, to fit the
		/// widest header added so far.
		/// </summary>
		private int LineHead_Width;
		private const int head_row_space = 10;

		private readonly List<MTB_Line> TextData;

		private GUI_ScrollBar ScrollBar;

		#endregion

		#region GUI_TextMulti: Constructors

		public GUI_TextMulti(bool RenderBG, int headerWidth) : base(string.Empty)
		{
			RenderBackground = RenderBG;
			TextData = new List<MTB_Line>();

			LineHead_Width = headerWidth;

			NextLine_Y = 10;

			cRTContainer = true;
			cDragType = Enum_DDType.Target;
		}

		public override void AddedToParent()
		{
			// The scroll bar is created here rather than in the constructor. Update_LineWrap and
			// ScrollToEnd reach it once content overflows, so they need the control to be parented
			// first.
			ScrollBar = new GUI_ScrollBar(Event_VScroll, row_height);
			Controls_AddChild(ScrollBar);
		}

		#endregion

		#region GUI_TextMulti: Render/Calc

		public override void CalculateRenderArea(bool IncChildren = true)
		{
			int OldWidth = cWidth;
			int OldHeight = cHeight;

			base.CalculateRenderArea(IncChildren);

			RT_Position = new Vector2(cAbsLeft, cAbsTop);
			RT_ClipArea = new Rectangle(0, 0,cWidth, cHeight);

			// Every row is laid out again on each recalculation, because a new width can change
			// how many lines each body wraps to.
			Update_LineWrap();

			// The surface is rebuilt only on first use or after a size change, and the old one is
			// disposed first.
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

		#region GUI_TextMulti: Dynamic Size Calculator

		/// <summary>This method will calculate the render width of a text input.</summary>
		private void Calculate_HeaderWidth(SpriteFont obFont, string strHeader)
		{
			// Empty headers never widen the column. A wider header lays out all existing rows
			// again, so they share the new column edge.
			if (strHeader != string.Empty)
			{
				var intLabelWidth = UIUtils.CalculateTextWidth(obFont, strHeader);

				if (intLabelWidth > LineHead_Width)
				{
					LineHead_Width = intLabelWidth;
					Update_LineWrap();
				}
			}
		}

		private void Update_LineWrap()
		{
			// Rows stack from a 10 px top offset, and each row is row_height times its body's
			// wrapped line count. For example, a body that wraps to 3 lines is 66 px tall and
			// moves the next row from 10 to 76.
			NextLine_Y = 10;
			foreach (var Line in TextData)
			{
				Line.LineHeight = row_height * Line.Lable_Body.LineWrapCount;

				Line.Lable_Header.cTop = NextLine_Y;
				Line.Lable_Body.cTop = NextLine_Y;

				Line.Lable_Body.cHeight = Line.LineHeight;

				Line.Lable_Header.cWidth = LineHead_Width;
				Line.Lable_Body.cLeft = LineHead_Width + head_row_space;

				NextLine_Y += Line.LineHeight;
			}

			if (NextLine_Y > cHeight)
			{
				// This is read before ScrMax changes. A view that is already at the bottom follows
				// new rows, while a view scrolled up keeps its place.
				var ScrolltoEnd = ScrollBar.ScrollValue >= ScrollBar.ScrMax;

				// Range is content height plus bottom margin minus visible height, e.g. 300 + 10 -
				// 200 = 110. When all content fits, the range is left as it was.
				ScrollBar.ScrMax = (NextLine_Y + TopMarginDefault) - cHeight;

				if (ScrolltoEnd)
					ScrollToEnd();
			}

			RedrawNeeded = true;
		}

		#endregion

		#region GUI_TextMulti: Events

		private void Event_VScroll(IUIControl source)
		{
			// Only label children receive the offset, so the scroll bar itself does not move.
			foreach(var Control in cChildControls.Values)
				if (Control is GUI_Label)
					Control.cOffsetScrollY = ScrollBar.ScrollOffset;

			RedrawNeeded = true;
		}

		public void ScrollToEnd()
		{
			// Does nothing while all rows fit in the control.
			if (NextLine_Y > cHeight)
			{
				ScrollBar.Scroll_SetPosition(ScrollBar.ScrMax);
				RedrawNeeded = true;
			}
		}

		#endregion

		#region GUI_TextMulti: Public Methods

		/// <summary>
		/// Builds a detached row for Data_AddLine. A non-empty header gets a trailing colon, and
		/// non-bold lines switch both labels to the regular font. Default and hover colours are the
		/// same, so rows do not change colour on hover.
		/// </summary>
		public static MTB_Line CreateTextLine(string headerText, string bodyText, bool isBold, Color colour)
		{
			var Line = new MTB_Line
			{
				Lable_Header = new GUI_Label(headerText == string.Empty ? headerText : headerText + ":"),
				Lable_Body = new GUI_Label(bodyText)
			};

			if (!isBold)
			{
				Line.Lable_Header.cFont = UIGlobals.UITheme.Font_Regular;
				Line.Lable_Body.cFont = UIGlobals.UITheme.Font_Regular;
			}

			Line.Lable_Header.cTextHAlign = UICHorizontalAlign.Right;
			Line.Lable_Body.cEnableTextWrap = true;

			Line.Lable_Header.SetTextColour(UITileType.Default, colour);
			Line.Lable_Header.SetTextColour(UITileType.Hover, colour);
			Line.Lable_Body.SetTextColour(UITileType.Default, colour);
			Line.Lable_Body.SetTextColour(UITileType.Hover, colour);

			Line.Lable_Header.cTextVAlign = UICVerticalAlign.Top;
			Line.Lable_Body.cTextVAlign = UICVerticalAlign.Top;

			return Line;
		}

		public void Data_AddLine(BaseTaskEventArgs e)
		{
			// The row arrives through the event's PassObject. Any other type fails the debug
			// assertion.
			var Line = e.PassObject as MTB_Line;

			Debug.Assert(Line != null, nameof(Line) + " != null");

			// The column is widened first, so the anchors below use the final header width.
			Calculate_HeaderWidth(Line.Lable_Header.cFont.GetFont, Line.Lable_Header.cText);

			Line.Lable_Header.SetAnchorDefault(0, NextLine_Y, LineHead_Width, row_height);
			// Body starts after the header plus a 10 px gap and keeps a 20 px right margin.
			Line.Lable_Body.SetAnchorLeftRight(LineHead_Width + head_row_space, 20);
			Line.Lable_Body.SetAnchorTop(NextLine_Y, row_height);

			Controls_AddChild(Line.Lable_Header);
			Controls_AddChild(Line.Lable_Body);

			TextData.Add(Line);

			// Recalculating lays out every row again, including the new one, and updates the
			// scroll range.
			CalculateRenderArea();
		}

		#endregion

		#region GUI_TextMulti: Draw/Input

		public override bool InputTest_Hover(Point MousePos)
		{
			// While the scroll bar is dragged, labels are forced out of hover and only the scroll
			// bar is tested, so the drag is not taken over by labels under the pointer.
			if (ScrollBar.IsDragging)
			{
				ForceChildHoverOff();
				cHover = ScrollBar.InputTest_Hover(MousePos);
				return cHover || cHoverChildCount > 0;
			}
			
			return base.InputTest_Hover(MousePos);
		}

		public override void Draw()
		{
			if (cVisible)
			{
				Draw_Background();
				// Background is drawn directly, then the cached surface, then the scroll bar on
				// top.
				UIGlobals.SpriteBatchText.Draw(RenderTarget, RT_Position, RT_ClipArea, Color.White);
				ScrollBar.Draw();
			}
		}

		public override void DrawRenderTargets()
		{
			if (cVisible && RedrawNeeded)
			{
				RedrawNeeded = false;
				// The shared sprite batch is ended before switching targets and restarted
				// afterwards, so later drawing goes to the back buffer again.
				UIGlobals.SpriteBatch_End();

				UIGlobals.GFXDivice.SetRenderTarget(RenderTarget);
				UIGlobals.GFXDivice.Clear(Color.Transparent);
				UIGlobals.SpriteBatch_Begin();

				foreach (var Line in TextData)
					if (Line.Lable_Body.cAbsBottom > 0 && Line.Lable_Body.cAbsTop < cHeight)
					{
						Line.Lable_Header.Draw();
						Line.Lable_Body.Draw();
					}

				UIGlobals.SpriteBatch_End();
				UIGlobals.GFXDivice.SetRenderTarget(null);
				UIGlobals.SpriteBatch_Begin();
			}
		}

		#endregion
	}
}
