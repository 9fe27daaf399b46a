/*
 * Implements a tree of GUI controls that lay themselves out against a parent, build textured frame
 * tiles, wrap and place text, and route mouse input. A control joins a window through
 * Controls_AddChild, which gives it a window-wide index and then calls AddedToParent to create its
 * text wrapper. CalculateRenderArea turns anchors into absolute bounds and text offsets,
 * RenderTiles_Update moves the tiles to those bounds, and both recurse into children. Hover and
 * disabled state are shared as counters: hover counts climb to every ancestor, disabled counts
 * spread down to every descendant, and both feed SetRenderTileMode, which picks the clip and
 * colour index that Draw uses.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Galaxy.Viewer.GUI.Controls;
using Galaxy.Common.Assets;
using Galaxy.Common.Utils;

namespace Galaxy.Viewer.GUI
{
	public class UIControl : IUIControl
	{
		/// <summary>
		/// Key of this control in its parent's cChildControls, taken from the window's
		/// GetNextControlIndex when the control is added.
		/// </summary>
		public int cIndex { get; set; }
		/// <summary>
		/// Only values above zero put the control into GetAllTabControls; the constructor starts it
		/// at -1.
		/// </summary>
		public int TabIndex { get; set; }

		private bool _enabled;
		private bool _selected;
		public IUIControl cParent { get; set; }
		public IUIWindow cParentWindow { get; set; }
		/// <summary>
		/// Number of disabled ancestors; any value above zero draws this control as disabled even
		/// while cEnabled is true.
		/// </summary>
		private int _disabledChildCount { get; set; }
		public bool cEnabled
		{
			get { return _enabled; }
			set
			{
				// Only a real change touches the counters, since setting the same value twice
				// would otherwise push the children's counts out of step.
				if (_enabled != value)
				{
					_enabled = value;
					SetRenderTileMode();

					// Each direct child adjusts its count and passes the same step to its own
					// children, so disabling one control raises the count by one across its whole
					// subtree and enabling it lowers the count again.
					foreach (UIControl c in cChildControls.Values)
					{
						c.UpdateDisChildCount(_enabled ? -1 : 1);
					}
				}
			}
		}
		public bool cVisible { get; set; }
		public virtual bool cSelected
		{
			get { return _selected; }
			set
			{
				_selected = value;
				SetRenderTileMode();
			}
		}

		public Asset_Font cFont { get; set; }
		public int cWidth { get; set; }
		public int cHeight { get; set; }
		public int cLeft { get; set; }
		public int cTop { get; set; }
		public int cRight { get; set; }
		public int cBottom { get; set; }
		public int cAbsTop { get; set; }
		public int cAbsLeft { get; set; }
		public int cAbsBottom { get; set; }
		public int cAbsRight { get; set; }
		/// <summary>
		/// Zero for this class; children read it through cParent in CalculateRenderArea, adding it
		/// to their top and subtracting it from stretched heights.
		/// </summary>
		public int cOffsetTop
		{
			get { return 0; }
		}
		private int _ScrollY;
		protected bool cAnchorBottom { get; set; }
		protected bool cAnchorRight { get; set; }
		protected bool cAnchorLeft { get; set; }
		protected bool cAnchorTop { get; set; }
		public virtual int cOffsetScrollY
		{
			get { return _ScrollY; }
			set
			{
				// Layout and tiles are rebuilt only when the value changes, because both passes
				// recurse through every child.
				if (_ScrollY != value)
				{
					_ScrollY = value;
					CalculateRenderArea(true);
					RenderTiles_Update(true);
				}
			}
		}
		public bool cRTContainer { get; set; }
		public Enum_DDType cDragType { get; set; }
		/// <summary>
		/// True when the parent draws its children into its own render target and this control
		/// hasn't set BlockInsideRenderTarget; positions and mouse points are then measured from
		/// the parent's top-left corner instead of the screen.
		/// </summary>
		protected bool CheckInsideRenderTarget
		{
			get
			{
				return cParent.cRTContainer && !BlockInsideRenderTarget;
			}
		}

		/// <summary>
		/// Milliseconds left in which a second left release counts as a double click; a single
		/// click sets it to 500 and Update runs it down.
		/// </summary>
		private double _DoubleClickTimeout;

		protected GUITextureTile[] RenderTiles { get; set; }
		protected int cTileCount { get; set; }
		protected int RTileClipMode { get; set; }
		protected int RTileColourMode { get; set; }
		/// <summary>
		/// Maps each colour mode, a UITileType value, to the TileClipArea index drawn for it; every
		/// entry is zero unless a subclass fills it in.
		/// </summary>
		protected int[] RTileModeIndices { get; set; }
		protected Color[] cColour_RTile { get; set; }
		protected Color[] cColour_Text { get; set; }
		public bool BlockInsideRenderTarget;

		/// <summary>
		/// Number of hovered descendants, kept current by UpdateHoverChildCount as descendants
		/// enter and leave hover.
		/// </summary>
		public int cHoverChildCount { get; private set; }
		private bool _Hover;
		public bool cHover
		{
			get { return _Hover; }
			set
			{
				if (_Hover != value)
				{
					_Hover = value;
					SetRenderTileMode();
					// Adds or removes one from every ancestor's cHoverChildCount, which lets
					// InputTest_Hover and InputTest_Click skip subtrees with nothing under the
					// mouse.
					cParent.UpdateHoverChildCount(_Hover ? 1 : -1);
					this.Event_OnHoverChanged?.Invoke(this);
				}
			}
		}

		protected bool cAcceptKeyboard { get; set; }


		public Dictionary<int, IUIControl> cChildControls;
		public WrapLine[] TextLines;
		protected string con_text;
		public virtual string cText
		{
			get { return this.con_text; }
			set
			{
				// Replaces the wrapper and recomputes the line offsets straight away.
				this.con_text = value;
				CreateTextWrapper(true);
				CalculateTextPosition();
			}
		}

		private bool _EnableWrapping;
		public bool cEnableTextWrap
		{
			get { return _EnableWrapping; }
			// With a wrapper already present this only flags a rewrap; the full or basic wrapper
			// is chosen only when a wrapper is created, on first use or when cText is set.
			set { _EnableWrapping = value; CreateTextWrapper(false);  }
		}
		protected ILineWrapper LineWrapper;

		public Vector2 cTextOffset { get; set; }
		public UICHorizontalAlign cTextHAlign { get; set; }
		public UICVerticalAlign cTextVAlign { get; set; }

		public Delegate_ControlEvent Event_OnClick { get; set; }
		public Delegate_ControlEvent Event_OnDoubleClick { get; set; }
		public Delegate_ControlEvent Event_OnReturn { get; set; }
		public Delegate_ControlEvent Event_OnHoverChanged { get; set; }
		public Delegate_ControlEvent Event_OnLostFocus { get; set; }
		public Delegate_ControlEvent Event_OnGainFocus { get; set; }

		public GUI_ContextMenu ContextMenu { get; set; }

		/// <summary>
		/// Control handed to the Event_OnClick and Event_OnDoubleClick handlers; defaults to this
		/// control.
		/// </summary>
		public IUIControl ClickSource { get; set; }

		public UIControl(string strText)
		{
			// Allocated before cEnabled is set below, because that setter calls SetRenderTileMode,
			// which reads this array.
			this.RTileModeIndices = new int[4];
			this.cColour_RTile = new Color[] { Color.White, Color.White, Color.White, Color.White };
			this.cColour_Text = new Color[] { UIGlobals.UITheme.TextColor_Enabled, UIGlobals.UITheme.TextColor_Heading, UIGlobals.UITheme.TextColor_Disabled, UIGlobals.UITheme.TextColor_Heading };
			this.cTextHAlign = UICHorizontalAlign.Left;
			
			// Must exist before cEnabled is set, since its setter walks the children.
			this.cChildControls = new Dictionary<int, IUIControl>();
			this.cFont = UIGlobals.UITheme.Font_Bold;
			// The backing field starts false, so this assignment does run the setter.
			this.cEnabled = true;
			this.cVisible = true;
			this.ClickSource = this;
			this.TabIndex = -1;

			// Written to the field rather than through cText so that no wrapper is built yet;
			// AddedToParent creates one once the control sits in a window.
			this.con_text = strText;
		}

		/// <summary>
		/// Builds a full or basic wrapper when none exists or recreate is set; otherwise it marks
		/// the current wrapper to rewrap on the next CalculateTextPosition.
		/// </summary>
		private void CreateTextWrapper(bool recreate)
		{
			if (this.LineWrapper == null | recreate)
			{
				if (_EnableWrapping)
				{
					this.LineWrapper = new LineWrapperFull();
				}
				else
				{
					this.LineWrapper = new LineWrapperBasic();
				}
			}
			else
			{
				this.LineWrapper.DoLineReWrap = true;
			}
		}

		/// <summary>
		/// Each anchor setter records offsets and flags a side; CalculateRenderArea reads the
		/// flags, so a left-right or top-bottom pair stretches with the parent while a single side
		/// keeps the given size.
		/// </summary>
		public virtual void SetAnchorDefault(int left, int top, int width, int height)
		{
			this.SetAnchorLeft(left, width);
			this.SetAnchorTop(top, height);
		}
		public virtual void SetAnchorLeft(int left, int width)
		{
			this.cLeft = left;
			this.cWidth = width;
			this.cAnchorLeft = true;
		}
		public virtual void SetAnchorLeftRight(int left, int right)
		{
			this.cLeft = left;
			this.cRight = right;
			this.cAnchorLeft = true;
			this.cAnchorRight = true;
		}
		public virtual void SetAnchorRight(int right, int width)
		{
			this.cRight = right;
			this.cWidth = width;
			this.cAnchorRight = true;
		}
		//VERTICAL
		public virtual void SetAnchorTop(int top, int height)
		{
			this.cTop = top;
			this.cHeight = height;
			this.cAnchorTop = true;
		}
		public virtual void SetAnchorTopBottom(int top, int bottom)
		{
			this.cTop = top;
			this.cBottom = bottom;
			this.cAnchorTop = true;
			this.cAnchorBottom = true;
		}
		public virtual void SetAnchorBottom(int bottom, int height)
		{
			this.cBottom = bottom;
			this.cHeight = height;
			this.cAnchorBottom = true;
		}

		public void SetColour(UITileType RTileMode, Color newColour)
		{
			// The mode is used as an index into a four-slot array, matching the colour mode chosen
			// by SetRenderTileMode.
			this.cColour_RTile[(int)RTileMode] = newColour;
		}
		public void SetTextColour(UITileType RTileMode, Color newColour)
		{
			this.cColour_Text[(int)RTileMode] = newColour;
		}

		/// <summary>
		/// Needs cParentWindow, so a control must itself be added before it can take children; a
		/// repeated cIndex makes Dictionary.Add throw.
		/// </summary>
		public virtual void Controls_AddChild(IUIControl obControl)
		{
			if (this.cParentWindow == null)
			{
				throw new Exception("UIControl Exception. Unable to add child control before this control is added to its parent!");
			}
			obControl.cIndex = this.cParentWindow.GetNextControlIndex;
			obControl.cParent = this;
			obControl.cParentWindow = this.cParentWindow;
			cChildControls.Add(obControl.cIndex, obControl);
			// Called last so the child already sees its parent and window when it builds its
			// wrapper.
			obControl.AddedToParent();
		}
		public virtual void Controls_RemoveChild(IUIControl obControl)
		{
			if (cChildControls.ContainsKey(obControl.cIndex))
			{
				cChildControls.Remove(obControl.cIndex);
			}
		}
		public virtual void AddedToParent()
		{
			CreateTextWrapper(false);
		}

		/// <summary>
		/// Priority runs disabled, then selected while not hovered, then hover, then default, so a
		/// selected control under the mouse draws as hover.
		/// </summary>
		protected void SetRenderTileMode()
		{
			//Set drawcolor mode.
			if (!cEnabled | _disabledChildCount > 0)
			{
				this.RTileColourMode = (int)UITileType.Disabled;
			}
			else
			{
				if (cSelected && !cHover)
				{
					this.RTileColourMode = (int)UITileType.Selected;
				}
				else
				{
					if (cHover)
					{
						this.RTileColourMode = (int)UITileType.Hover;
					}
					else
					{
						this.RTileColourMode = (int)UITileType.Default;
					}
				}
			}

			// The clip index is looked up per state, letting a subclass draw a different tile
			// region for hover or disabled.
			this.RTileClipMode = this.RTileModeIndices[this.RTileColourMode];
		}
		/// <summary>
		/// Example: with the parent at absolute left 100 and width 300, a child anchored left 10
		/// and right 20 gets width 270 and spans 110 to 380; anchored right only, with right 20 and
		/// width 50, it starts at 100 + 300 - 70 = 330.
		/// </summary>
		public virtual void CalculateRenderArea(bool IncChildren = true)
		{
			int ParentLeft = this.cParent.cAbsLeft;
			int ParentTop = this.cParent.cAbsTop;

			// Inside a parent's render target, coordinates start from the target's own origin.
			if (CheckInsideRenderTarget)
			{
				ParentLeft = 0;
				ParentTop = 0;
			}

			int old_width = this.cWidth;

			//Only anchor if the control width is supposed to be relative to the parent width.
			if (this.cAnchorLeft && this.cAnchorRight)
			{
				this.cWidth = this.cParent.cWidth - (this.cRight + this.cLeft);
			}

			if (this.cEnableTextWrap)
			{
				// Lines are rewrapped only when the width has changed, so a repeated layout pass
				// keeps the existing TextLines.
				this.LineWrapper.DoLineReWrap = (old_width == this.cWidth) ? false : true;
			}

			if (this.cAnchorTop && this.cAnchorBottom)
			{
				this.cHeight = this.cParent.cHeight - (this.cTop + this.cBottom + this.cParent.cOffsetTop);
			}

			//Derive control absolute left and right.
			if (this.cAnchorRight)
			{
				this.cAbsLeft = ParentLeft + this.cParent.cWidth - (this.cRight + this.cWidth);
			}
			else
			{
				this.cAbsLeft = ParentLeft + this.cLeft;
			}
			this.cAbsRight = this.cAbsLeft + this.cWidth;

			//Derive control absolute top and bottom.
			if (this.cAnchorBottom)
			{
				// Example: parent top 50 and height 200, bottom 10 and height 30, no scroll, gives
				// a top of 50 + 200 - 40 = 210.
				this.cAbsTop = ParentTop + this.cParent.cHeight + this._ScrollY - (this.cBottom + this.cHeight);
			}
			else
			{
				// _ScrollY shifts this control and, through its absolute top, every child laid out
				// against it.
				this.cAbsTop = ParentTop + this.cParent.cOffsetTop + this.cTop + this._ScrollY;
			}
			this.cAbsBottom = this.cAbsTop + this.cHeight;

			this.CalculateTextPosition();

			if (IncChildren)
			{
				foreach (IUIControl ctrl in this.cChildControls.Values)
				{
					ctrl.CalculateRenderArea(true);
				}
			}
		}
		/// <summary>
		/// Each line starts at cTextOffset plus the control's absolute corner and is stacked below
		/// the previous one by its measured height plus a 3 pixel pad.
		/// </summary>
		protected virtual void CalculateTextPosition()
		{
			if (LineWrapper == null) { return; }

			// Wraps only when flagged or on the first call; otherwise the existing TextLines are
			// reused.
			if (this.LineWrapper.DoLineReWrap | this.TextLines == null)
			{
				this.TextLines = this.LineWrapper.WrapLines(this);
			}

			int LineCount = 0;
			int LineHeightPad = 3;

			for (int i = 0; i < this.TextLines.Length; i++)
			{
				Vector2 currMSize = this.cFont.GetFont.MeasureString(this.TextLines[i].Text);
				this.TextLines[i].Offset = this.cTextOffset;
				this.TextLines[i].Offset.Y += this.cAbsTop + LineCount;
				this.TextLines[i].Offset.X += this.cAbsLeft;

				//Alignment
				//Horizontal
				if (this.cTextHAlign == UICHorizontalAlign.Centre)
				{
					// cWidth / 2 is integer division: a width of 101 and a 40 pixel line give 50 -
					// 20 = 30.
					this.TextLines[i].Offset.X += (this.cWidth / 2 - (currMSize.X / 2f));
				}
				else if (this.cTextHAlign == UICHorizontalAlign.Right)
				{
					this.TextLines[i].Offset.X += (this.cWidth) - currMSize.X;
				}
				//Vertical
				if (this.cTextVAlign == UICVerticalAlign.Middle)
				{
					// Centres the whole block of lines: height 40 with one 16 pixel line gives 20
					// - 19 / 2 = 10.5 added to the top.
					this.TextLines[i].Offset.Y += (this.cHeight / 2 - (currMSize.Y + LineHeightPad) * (this.TextLines.Length) / 2f);
				}
				else if (this.cTextVAlign == UICVerticalAlign.Bottom)
				{
					this.TextLines[i].Offset.Y += (this.cHeight) - (currMSize.Y + LineHeightPad) * (this.TextLines.Length) - LineHeightPad;
				}

				// Snaps the offset to whole pixels.
				Point pt = this.TextLines[i].Offset.ToPoint(); //Rounding to avoid jitter
				this.TextLines[i].Offset = pt.ToVector2();

				LineCount += (int)currMSize.Y + LineHeightPad;
			}
		}

		public virtual void RenderTiles_Generate()
		{
			foreach (IUIControl ctrl in this.cChildControls.Values)
			{
				ctrl.RenderTiles_Generate();
			}
		}
		/// <summary>
		/// Absolute tile rectangles are the local ones moved by cAbsLeft and cAbsTop, so this must
		/// run after CalculateRenderArea whenever the control moves.
		/// </summary>
		public virtual void RenderTiles_Update(bool IncChildren = true)
		{
			for (int i = 0; i < this.cTileCount; i++)
			{
				this.RenderTiles[i].TilePosAbs = this.RenderTiles[i].TilePosLocal;
				this.RenderTiles[i].TilePosAbs.X += this.cAbsLeft;
				this.RenderTiles[i].TilePosAbs.Y += this.cAbsTop;
			}
			// Also refreshes the colour and clip mode.
			this.SetRenderTileMode();

			if (IncChildren)
			{
				foreach (IUIControl ctrl in this.cChildControls.Values)
				{
					ctrl.RenderTiles_Update(true);
				}
			}
		}
		protected void RenderTiles_Debug()
		{
			this.cTileCount = 1;
			GUITextureTile t = UIUtils.GetTileTemplate();
			t.TilePosLocal = new Rectangle(0, 0, this.cWidth, this.cHeight);
			t.TileClipArea[0] = UIGlobals.UITheme.ClipManager.debug_fill;

			this.RenderTiles = new GUITextureTile[cTileCount];
			this.RenderTiles[0] = t;

			this.RenderTiles_Update(false);
		}
		/// <summary>
		/// Builds a nine-slice frame: a centre fill, side and top/bottom strips cut into segments
		/// twice the theme tile size, and four corners.
		/// </summary>
		protected void RenderTiles_Default(bool isTopMenuPanel = false)
		{
			List<GUITextureTile> ListTiles = new List<GUITextureTile>();

			int tileSizeMul = 2;

			//Inner Material
			GUITextureTile tileCVM = UIUtils.GetTileTemplate();
			tileCVM.TilePosLocal = new Rectangle(UIGlobals.UITheme.ClipManager.tile_size, UIGlobals.UITheme.ClipManager.tile_size, this.cWidth - UIGlobals.UITheme.ClipManager.tile_size * 2, this.cHeight - (UIGlobals.UITheme.ClipManager.tile_size * 2));
			tileCVM.TileClipArea[0] = UIGlobals.UITheme.ClipManager.con_center;

			// For a top menu panel the centre reaches the top edge, the top strip is left out
			// below, and the top corners use side border clips.
			if (isTopMenuPanel)
			{
				tileCVM.TilePosLocal.Y -= UIGlobals.UITheme.ClipManager.tile_size;
				tileCVM.TilePosLocal.Height += UIGlobals.UITheme.ClipManager.tile_size;
			}

			ListTiles.Add(tileCVM);

			//Side Vertical borders
			Point bPosVL = new Point(0, UIGlobals.UITheme.ClipManager.tile_size);
			Point bPosVR = new Point(this.cWidth - UIGlobals.UITheme.ClipManager.tile_size, UIGlobals.UITheme.ClipManager.tile_size);

			Point bPosHT = new Point(UIGlobals.UITheme.ClipManager.tile_size, 0);
			Point bPosHB = new Point(UIGlobals.UITheme.ClipManager.tile_size, this.cHeight - UIGlobals.UITheme.ClipManager.tile_size);

			int VerticalHeight = (this.cHeight - UIGlobals.UITheme.ClipManager.tile_size * 2);
			int HorizontalWidth = (this.cWidth - (UIGlobals.UITheme.ClipManager.tile_size * 2));

			// Example: tile_size 4 and height 50 give a strip of 42, segments of 8 and VCount 42 /
			// 8 + 1 = 6, so five full segments plus a last one 42 % 8 = 2 high; when the strip
			// divides evenly the last segment has height zero.
			int VCount = VerticalHeight   / ((UIGlobals.UITheme.ClipManager.tile_size * tileSizeMul)) + 1;
			int HCount = HorizontalWidth / ((UIGlobals.UITheme.ClipManager.tile_size * tileSizeMul)) + 1;

			for (int r = 0; r < VCount; r++)
			{
				GUITextureTile TileVL = UIUtils.GetTileTemplate();
				GUITextureTile TileVR = UIUtils.GetTileTemplate();

				TileVL.TilePosLocal = new Rectangle(bPosVL.X, bPosVL.Y + (UIGlobals.UITheme.ClipManager.tile_size * tileSizeMul) * r, UIGlobals.UITheme.ClipManager.tile_size, UIGlobals.UITheme.ClipManager.tile_size * tileSizeMul);
				TileVR.TilePosLocal = new Rectangle(bPosVR.X, bPosVR.Y + (UIGlobals.UITheme.ClipManager.tile_size * tileSizeMul) * r, UIGlobals.UITheme.ClipManager.tile_size, UIGlobals.UITheme.ClipManager.tile_size * tileSizeMul);

				TileVL.TileClipArea[0] = UIGlobals.UITheme.ClipManager.con_border_l;
				TileVR.TileClipArea[0] = UIGlobals.UITheme.ClipManager.con_border_r;

				//Handle remainder
				if (r == VCount - 1)
				{
					int remainder = VerticalHeight % (UIGlobals.UITheme.ClipManager.tile_size * tileSizeMul);
					// The clip is trimmed with the tile so source and destination keep the same
					// size and the texture is cut rather than squashed.
					TileVL.TileClipArea[0].Height = remainder;
					TileVL.TilePosLocal.Height = remainder;

					TileVR.TileClipArea[0].Height = remainder;
					TileVR.TilePosLocal.Height = remainder;
				}

				ListTiles.Add(TileVL);
				ListTiles.Add(TileVR);
			}

			for (int r = 0; r < HCount; r++)
			{
				GUITextureTile TileHT = UIUtils.GetTileTemplate();
				GUITextureTile TileHB = UIUtils.GetTileTemplate();

				TileHT.TilePosLocal = new Rectangle(bPosHT.X + (UIGlobals.UITheme.ClipManager.tile_size * tileSizeMul) * r, bPosHT.Y, UIGlobals.UITheme.ClipManager.tile_size * tileSizeMul, UIGlobals.UITheme.ClipManager.tile_size);
				TileHB.TilePosLocal = new Rectangle(bPosHB.X + (UIGlobals.UITheme.ClipManager.tile_size * tileSizeMul) * r, bPosHB.Y, UIGlobals.UITheme.ClipManager.tile_size * tileSizeMul, UIGlobals.UITheme.ClipManager.tile_size);

				TileHT.TileClipArea[0] = UIGlobals.UITheme.ClipManager.con_border_t;
				TileHB.TileClipArea[0] = UIGlobals.UITheme.ClipManager.con_border_b;

				//Handle remainder
				if (r == HCount - 1)
				{
					int remainder = HorizontalWidth % (UIGlobals.UITheme.ClipManager.tile_size * tileSizeMul);
					TileHT.TileClipArea[0].Width = remainder;
					TileHT.TilePosLocal.Width = remainder;

					TileHB.TileClipArea[0].Width = remainder;
					TileHB.TilePosLocal.Width = remainder;
				}

				if (!isTopMenuPanel)
				{
					ListTiles.Add(TileHT);
				}
				ListTiles.Add(TileHB);
			}


			GUITextureTile TileBL = UIUtils.GetTileTemplate();
			GUITextureTile TileBR = UIUtils.GetTileTemplate();
			GUITextureTile TileTL = UIUtils.GetTileTemplate();
			GUITextureTile TileTR = UIUtils.GetTileTemplate();

			//Border tiles
			TileTL.TilePosLocal = new Rectangle(bPosVL.X, 0, UIGlobals.UITheme.ClipManager.tile_size, UIGlobals.UITheme.ClipManager.tile_size);
			TileTR.TilePosLocal = new Rectangle(bPosVR.X,0, UIGlobals.UITheme.ClipManager.tile_size, UIGlobals.UITheme.ClipManager.tile_size);
			TileBL.TilePosLocal = new Rectangle(bPosVL.X, this.cHeight - UIGlobals.UITheme.ClipManager.tile_size, UIGlobals.UITheme.ClipManager.tile_size, UIGlobals.UITheme.ClipManager.tile_size);
			TileBR.TilePosLocal = new Rectangle(bPosVR.X, this.cHeight - UIGlobals.UITheme.ClipManager.tile_size, UIGlobals.UITheme.ClipManager.tile_size, UIGlobals.UITheme.ClipManager.tile_size);

			TileTL.TileClipArea[0] = UIGlobals.UITheme.ClipManager.con_corner_tl;
			TileTR.TileClipArea[0] = UIGlobals.UITheme.ClipManager.con_corner_tr;
			TileBL.TileClipArea[0] = UIGlobals.UITheme.ClipManager.con_corner_bl;
			TileBR.TileClipArea[0] = UIGlobals.UITheme.ClipManager.con_corner_br;

			if (isTopMenuPanel)
			{
				TileTL.TileClipArea[0] = UIGlobals.UITheme.ClipManager.con_border_l;
				TileTR.TileClipArea[0] = UIGlobals.UITheme.ClipManager.con_border_r;
			}

			ListTiles.Add(TileTL);
			ListTiles.Add(TileTR);
			ListTiles.Add(TileBL);
			ListTiles.Add(TileBR);

			//Bulk set the render tiles and count.
			this.RenderTiles = ListTiles.ToArray();
			this.cTileCount = ListTiles.Count;

			// Passes false, so the children's tiles are left untouched here.
			this.RenderTiles_Update(false);
		}

		protected void RenderTiles_Plain()
		{
			this.cTileCount = 1;
			GUITextureTile t = UIUtils.GetTileTemplate();
			t.TilePosLocal = new Rectangle(0, 0, this.cWidth, this.cHeight);
			t.TileClipArea[0] = UIGlobals.UITheme.ClipManager.fill_white;

			this.RenderTiles = new GUITextureTile[cTileCount];
			this.RenderTiles[0] = t;

			this.RenderTiles_Update(false);
		}

		/// <summary>
		/// The double-click window runs down even while hidden; children of a hidden control get no
		/// updates.
		/// </summary>
		public virtual void Update(GameTime gTime)
		{
			if (this._DoubleClickTimeout > 0) { this._DoubleClickTimeout -= gTime.ElapsedGameTime.TotalMilliseconds; }

			if (this.cVisible)
			{
				foreach (IUIControl ctrl in this.cChildControls.Values)
				{
					ctrl.Update(gTime);
				}
			}
		}

		public void UpdateHoverChildCount(int increment)
		{
			// Recurses up through cParent, so each ancestor counts every hovered descendant.
			this.cHoverChildCount += increment;
			this.cParent.UpdateHoverChildCount(increment);
		}
		/// <summary>
		/// Called with +1 or -1 from an ancestor's cEnabled setter and passed on to every
		/// descendant.
		/// </summary>
		public void UpdateDisChildCount(int increment)
		{
			this._disabledChildCount += increment;
			SetRenderTileMode();

			foreach (UIControl c in cChildControls.Values)
			{
				c.UpdateDisChildCount(increment);
			}
		}

		/// <summary>
		/// MousePos is a struct copy, so the shift into render-target coordinates affects only this
		/// call and the children it is passed to.
		/// </summary>
		public virtual bool InputTest_Hover(Point MousePos)
		{
			if (this.cVisible)
			{
				if (CheckInsideRenderTarget)
				{
					MousePos.X -= cParent.cAbsLeft;
					MousePos.Y -= cParent.cAbsTop;
				}

				// Strict comparisons: a point lying on an edge is not inside.
				this.cHover = (MousePos.X > this.cAbsLeft && MousePos.X < this.cAbsRight && MousePos.Y > this.cAbsTop && MousePos.Y < this.cAbsBottom);

				// Inside a render-target container that isn't hovered, this control and its
				// subtree are switched off instead of tested.
				if (CheckInsideRenderTarget && !cParent.cHover)
				{
					if (cHover || cHoverChildCount > 0)
					{
						ForceChildHoverOff();
					}
				}
				else
				{
					// Children are tested only while this control or a descendant is hovered, so
					// moving away still reaches the children that must switch off.
					if (this.cHover || this.cHoverChildCount > 0)
					{
						foreach (IUIControl ctrl in this.cChildControls.Values)
						{
							ctrl.InputTest_Hover(MousePos);
						}
					}
				}
				// True when anything in this subtree is under the mouse.
				return (this.cHover || this.cHoverChildCount > 0);
			}
			return false; //No point in checking children since the parent is not visible.
		}
		public virtual void ForceChildHoverOff()
		{
			cHover = false;
			foreach (IUIControl ctrl in this.cChildControls.Values)
			{
				ctrl.ForceChildHoverOff();
			}
		}

		
		/// <summary>
		/// The parent handles the press before its children, and a child that records a click
		/// overwrites the parent's entry in EventManager, so the deepest claiming control is the
		/// one fired.
		/// </summary>
		public virtual bool InputTest_Click(Point MousePos, bool ButtonLeft, bool ButtonUp)
		{
			if (this.cEnabled && this.cVisible)
			{
				if (this.cHover)
				{
					if (CheckInsideRenderTarget)
					{
						MousePos.X -= cParent.cAbsLeft;
						MousePos.Y -= cParent.cAbsTop;
					}

					// Clicking a keyboard-accepting control gives it the window's input focus.
					if (this.cAcceptKeyboard)
					{
						cParentWindow.WinInputFocus = this;
					}

					if (ButtonLeft)
					{
						if (!ButtonUp)
						{
							//User may be starting a drag and drop. Deal with that.
							if (this.cDragType == Enum_DDType.Source || this.cDragType == Enum_DDType.Both)
							{
								UIGlobals.DDSource = this;
								UIGlobals.DDActive = true;
								UIGlobals.DDStart = cParentWindow.AbsoluteClickLocation;
							}
						}
						else
						{
							// A release with less than 1 ms left in the window starts a new click,
							// otherwise it is a double click; a drop needs a target drag type, an
							// active drag from another control, and more than 20 pixels between
							// press and release.
							if (_DoubleClickTimeout < 1)
							{
								//User may have completed a drag and drop. Deal with that.
								if ((this.cDragType == Enum_DDType.Target || this.cDragType == Enum_DDType.Both)
									&& UIGlobals.DDActive && UIGlobals.DDSource != this && GalaxyMathHelper.PointDistance(UIGlobals.DDStart, cParentWindow.AbsoluteClickLocation) > 20)
								{
									//Dropped item onto this target.
									UIGlobals.EventManager.StoreLast_OnDrop = this;
								}
								else
								{
									//No drag and drop. Single click.
									_DoubleClickTimeout = 500;
									// The click is recorded only when a handler exists, while the
									// 500 ms double-click window above opens either way.
									if (this.Event_OnClick != null)
									{
										UIGlobals.EventManager.StoreLast_OnClick = this;
									}
								}
							}
							else
							{
								if (this.Event_OnDoubleClick != null)
								{
									UIGlobals.EventManager.StoreLast_OnDoubleClick = this;
								}
							}
						}
					}
					else if (ButtonUp && this.ContextMenu != null)
					{
						// A non-left release over a control that has a menu queues the menu to
						// open.
						UIGlobals.EventManager.StoreLast_OpenContextMnu = this;
					}
					
					foreach (IUIControl ctrl in this.cChildControls.Values)
					{
						// The first child that reports a hit ends the search.
						if (ctrl.InputTest_Click(MousePos, ButtonLeft, ButtonUp)) { break; }
					}

					return true;
				}
				else
				{
					// This control isn't hovered, but a hovered descendant may lie outside its
					// bounds, so the children still get the click.
					if (this.cHoverChildCount > 0)
					{
						foreach (IUIControl ctrl in this.cChildControls.Values)
						{
							if (ctrl.InputTest_Click(MousePos, ButtonLeft, ButtonUp)) { return true; }
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Only forwards to the children; the first one that returns true stops the search.
		/// </summary>
		public virtual bool InputTest_Drag(Point MousePos)
		{
			if (CheckInsideRenderTarget)
			{
				MousePos.X = MousePos.X - cParent.cAbsLeft;
				MousePos.Y = MousePos.Y - cParent.cAbsTop;
			}

			foreach (IUIControl ctrl in this.cChildControls.Values)
			{
				if (ctrl.InputTest_Drag(MousePos))
				{
					return true;
				}
			}
			return false;
		}

		public virtual void Input_Keyboard(Microsoft.Xna.Framework.Input.Keys KeyValue, Enum_CharType enKeyType)
		{

		}

		/// <summary>
		/// Background, then text, then children, so children are painted over their parent.
		/// </summary>
		public virtual void Draw()
		{
			if (this.cVisible)
			{
				this.Draw_Background();
				this.Draw_Text();
				this.Draw_Children();
			}
		}
		public virtual void DrawRenderTargets()
		{
			foreach (IUIControl ctrl in this.cChildControls.Values)
			{
				ctrl.DrawRenderTargets();
			}
		}
		protected virtual void Draw_Background()
		{
			// A clip index below zero hides the background.
			if (this.RTileClipMode > -1)
			{
				for (int i = 0; i < this.cTileCount; i++)
				{
					UIGlobals.SpriteBatchAlpha.Draw(UIGlobals.UITheme.Texture_GUI.GetTexture, this.RenderTiles[i].TilePosAbs, this.RenderTiles[i].TileClipArea[this.RTileClipMode], cColour_RTile[this.RTileColourMode]);
				}
			}
		}
		protected virtual void Draw_Text()
		{
			// Lines come from the last layout pass, and the colour uses the same state index as
			// the tiles.
			if (this.cText != string.Empty)
			{
				for (int t = 0; t < this.TextLines.Length; t++)
				{
					UIGlobals.SpriteBatchText.DrawString(cFont.GetFont, this.TextLines[t].Text, this.TextLines[t].Offset, cColour_Text[RTileColourMode]);
				}
			}
		}

		protected void Draw_Children()
		{
			foreach (IUIControl ctrl in this.cChildControls.Values)
			{
				ctrl.Draw();
			}
		}

		/// <summary>
		/// Collects, parent before children, every visible and enabled control with TabIndex above
		/// zero; a hidden or disabled control leaves out its whole subtree.
		/// </summary>
		public void GetAllTabControls(ref List<UIControl> tabList)
		{
			if (this.cVisible && this.cEnabled)
			{
				if (this.TabIndex > 0) { tabList.Add(this); }

				foreach (UIControl ctrl in this.cChildControls.Values)
				{
					ctrl.GetAllTabControls(ref tabList);
				}
			}
		}
	}
}
