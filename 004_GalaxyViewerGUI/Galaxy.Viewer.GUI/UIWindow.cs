using System;
using System.Collections.Generic;
using System.Linq;
using Galaxy.Viewer.GUI.Controls;
using Galaxy.Viewer.GUI.Theme;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Galaxy.Common.Assets;

namespace Galaxy.Viewer.GUI
{
    /// <summary>
    /// Top-level window. Its position is measured from the screen, children hang off win_controls
    /// by cIndex, and CompareTo supplies the Z ordering.
    /// </summary>
    public class UIWindow : IUIWindow, IUIControl, IComparable<UIWindow>
    {
        #region Variables

        private Vector2 win_title_pos;

        protected GUI_Button win_button_close;

        /// <summary>
        /// Child UI elements
        /// </summary>
        public Dictionary<int, IUIControl> win_controls;

        private bool IsDragging;
        private bool IsResizeW;
        private bool IsResizeH;

        private Point DragOffSet;

        // Keep track of total number of controls ever assigned as child, even after removed.
        // Guarantees unique ID for all controls.
        private int NextControlIndex = -1;

        public IUIWindow cParentWindow { get; set; }
        public IUIControl cParent { get; set; }
        public string cName { get; set; }
        public int cIndex { get; set; }
        public string cText { get; set; }
        public bool cEnabled { get; set; }
        public bool cHover { get; set; }
        public bool cVisible { get; set; }
        public bool cSelected { get; set; }
        public bool WinShowTitleBar { get; set; }
        public bool WinCanClose { get; }
        public bool WinCanResize { get; set; }
        public bool WinSingleInstance { get; set; }

        // Amount of children under mouse cursor.
        public int cHoverChildCount { get; private set; }

        #endregion Variables

        #region Properties

        public Asset_Font cFont { get; set; }
        public GUI_WinZType WinZType { get; set; }
        public int WinZOrder { get; set; }
        public Vector2 cTextOffset { get; set; }
        public int cOffsetScrollY { get; set; }
        public int cOffsetTop
        {
            // Places top of window below window bar, given it exists.
            get
            {
                if (WinShowTitleBar)
                {
                    return UIGlobals.UITheme.ClipManager.tile_size;
                }
                return 0;
            }
        }

        public int cHeight { get; set; }
        public int cWidth { get; set; }
        public int cLeft { get; set; }
        public int cTop { get; set; }
        public int cRight { get; set; }
        public int cBottom { get; set; }
        public int cMinHeight { get; set; }
        public int cMinWidth { get; set; }

        // Absolutes assume parent is screen and not another component.
        public int cAbsTop
        {
            get { return cTop; }
            set { cTop = value; }
        }

        public int cAbsLeft
        {
            get { return cLeft; }
            set { cLeft = value; }
        }

        public int cAbsBottom { get; set; }
        public int cAbsRight { get; set; }

        protected int cTileCount { get; set; }
        protected GUITextureTile[] RenderTiles { get; set; }

        public bool cAnchorBottom { get; set; }
        public bool cAnchorRight { get; set; }
        public bool cAnchorLeft { get; set; }
        public bool cAnchorTop { get; set; }

        public bool cRTContainer { get; set; }

        public Color cText_ColorEnabled { get; set; }
        public Color cText_ColorDisabled { get; set; }
        public Color cText_ColorHover { get; set; }

        /// <summary>
        /// Incrementing child index, never repeated, guaranteed unique for this window
        /// </summary>
        public int GetNextControlIndex
        {
            get
            {
                // The getter has a side effect: every read uses up one index, and the first read
                // returns 0 because the counter starts at -1.
                NextControlIndex++;
                return NextControlIndex;
            }
        }

        public Point AbsoluteClickLocation { get; set; }
        public Enum_DDType cDragType { get; }
        public UICHorizontalAlign cTextHAlign { get; set; }
        public Delegate_ControlEvent Event_OnClick { get; set; }
        public Delegate_ControlEvent Event_OnDoubleClick { get; set; }
        public Delegate_ControlEvent Event_OnReturn { get; set; }
        public Delegate_ControlEvent Event_OnCloseRequest { get; set; }
        public Delegate_ControlEvent Event_OnHoverChanged { get; set; }
        public Delegate_ControlEvent Event_OnLostFocus { get; set; }
        public Delegate_ControlEvent Event_OnGainFocus { get; set; }

        public IUIControl WinInputFocus
        {
            get { return _InputTarget; }
            set
            {
                // Only a real change does anything. The old control gets OnLostFocus, then the new
                // one gets OnGainFocus, then the event manager is told. Assigning the current
                // value raises nothing.
                if (_InputTarget != value)
                {
                    // remove focus from
                    if (_InputTarget != null)
                    {
                        _InputTarget.Event_OnLostFocus?.Invoke(_InputTarget);
                        _InputTarget = null;
                    }
                    _InputTarget = value;

                    // set focus to new
                    if (_InputTarget != null)
                    {
                        _InputTarget.Event_OnGainFocus?.Invoke(_InputTarget);
                    }

                    // update system interface to new state
                    UIGlobals.EventManager.InvokeSetInputFocus(this);
                }
            }
        }
        private IUIControl _InputTarget;
        
        public bool WinHasInputFocus { get; set; }
        public IUIControl ClickSource { get; set; }
        public GUI_ContextMenu ContextMenu { get; set; }
        public int TabIndex { get; set; }

        #endregion Properties

        #region Windows Controls

        /// <summary>
        /// UIGlobals.UITheme must already be set, because the font and colours are read from it
        /// here.
        /// </summary>
        public UIWindow(bool HasClose)
        {
            // Initialize child controls dictionary.
            win_controls = new Dictionary<int, IUIControl>();

            // Initialize measurements so not accidentally zero width and height.
            this.cName = "Window";
            this.cText = this.cName;
            this.cWidth = 300;
            this.cHeight = 300;
            this.cMinWidth = this.cWidth;
            this.cMinHeight = this.cHeight;
            this.cEnabled = true;
            this.cVisible = true;

            // Set window Z height
            this.WinZType = GUI_WinZType.win_general;

            // Set default theme colours for heading text
            this.cFont = UIGlobals.UITheme.Font_Bold;
            this.cText_ColorEnabled = UIGlobals.UITheme.TextColor_Heading;
            this.cText_ColorDisabled = UIGlobals.UITheme.TextColor_Disabled;
            this.cText_ColorHover = UIGlobals.UITheme.TextColor_Heading;

            if (HasClose)
            {
                this.WinCanClose = true;
                win_button_close = new GUI_Button(string.Empty, ButtonType.win_close, Window_CloseRequest);
                this.win_button_close.SetAnchorTop(-24, 16); // relative to parent window's top left corner
                this.win_button_close.SetAnchorRight(8, 16);
                this.win_button_close.cEnabled = true;

                this.Controls_AddChild(this.win_button_close);
            }
        }

        /// <summary>
        /// Sets this window as both parent and parent window, then gives the child a fresh index.
        /// The counter never repeats, so the dictionary Add cannot meet an existing key.
        /// AddedToParent runs only after the child is stored.
        /// </summary>
        public void Controls_AddChild(IUIControl obControl)
        {
            obControl.cParent = this;
            obControl.cParentWindow = this;

            // indexes are sequential, required for window z-ordering
            obControl.cIndex = this.GetNextControlIndex;
            

            this.win_controls.Add(obControl.cIndex, obControl);
            obControl.AddedToParent();
        }

        public void Controls_RemoveChild(IUIControl obControl)
        {
            // A control that is not a child is ignored. Removed indexes are never handed out
            // again.
            if (this.win_controls.ContainsKey(obControl.cIndex))
            {
                this.win_controls.Remove(obControl.cIndex);
            }
        }

        #endregion Windows Controls

        #region Window Base Methods

        public virtual void AddedToParent() { }

        /// <summary>
        /// Recalculate location of this and child controls.
        /// </summary>
        public virtual void ScreenResize()
        {
            // Pass true because the window doesn't know how big to be until the viewer knows the screen size,
            // and the viewer child controls are inside the window, so had to pass it down as recursive.
            this.CalculateRenderArea(true);
            // Area comes before tiles. Tile sizes use cWidth and cHeight, and the absolute tile
            // positions use the cAbsLeft and cAbsTop just worked out.
            this.RenderTiles_Generate();

        }

        /// <summary>
        /// Compare window Z order
        /// </summary>
        public int CompareTo(UIWindow other)
        {
            // Both tests are reversed (other compared to this), so a sort puts the higher WinZType
            // first and, within one type, the higher WinZOrder first. For example, a WinZOrder of
            // 3 sorts ahead of 1. A null other throws.
            if (this.WinZType != other.WinZType)
            {
                return other.WinZType.CompareTo(this.WinZType);
            }

            if (this.WinZOrder != other.WinZOrder)
            {
                return other.WinZOrder.CompareTo(this.WinZOrder);
            }

            return 0;
        }

        /// <summary>
        /// Recalculate size and position for this element.
        /// This calls itself recursively for all child controls
        /// </summary>
        public virtual void CalculateRenderArea(bool IncChildren = true)
        {
            // If container is anchored left and right, calculate it's width
            if (this.cAnchorLeft && this.cAnchorRight)
            {
                // Stretch between both screen edges. With screen width 1920, cLeft 10 and cRight
                // 20, cWidth becomes 1890.
                this.cWidth = UIGlobals.ScreenWidth - (this.cRight + this.cLeft);
            }

            if (this.cAnchorTop && this.cAnchorBottom)
            {
                this.cHeight = UIGlobals.ScreenHeight - (this.cTop + this.cBottom);
            }

            // Work out absolute left and right.
            // Left and right are relative to parent, and top level controls have no parent,
            // so the screen is used directly.
            if (this.cAnchorRight)
            {
                // cAbsLeft writes through to cLeft, so a right-anchored window gets its cLeft
                // rewritten on every call. With screen 1920, cRight 20 and width 300, cLeft
                // becomes 1600.
                this.cAbsLeft = UIGlobals.ScreenWidth - (this.cRight + this.cWidth);
            }
            else
            {
                this.cAbsLeft = this.cLeft;
            }
            this.cAbsRight = this.cAbsLeft + this.cWidth;

            if (this.cAnchorBottom)
            {
                // cAbsTop writes through to cTop in the same way, so bottom anchoring rewrites
                // cTop.
                this.cAbsTop = UIGlobals.ScreenHeight - (this.cBottom + this.cHeight);
            }
            else
            {
                this.cAbsTop = this.cTop;
            }
            this.cAbsBottom = this.cAbsTop + this.cHeight;

            // cLeft and cTop equal the absolute position because of the aliasing above, so the
            // title text sits 15 px right and 9 px down from the window corner.
            this.win_title_pos = new Vector2(this.cLeft + 15, this.cTop + 9);

            if (IncChildren)
            {
                foreach (IUIControl obControl in this.win_controls.Values)
                {
                    obControl.CalculateRenderArea(true);
                }
            }
        }

        /// <summary>
        /// Creates window tiles to match this windows size from images stored in texture.
        /// </summary>
        public virtual void RenderTiles_Generate()
        {
            var obList = new List<GUITextureTile>();
            int iTileMult = 2; // height of all tiles will be multiple of this MULTIPLIED by tile_size

            // Each tile holds a source rectangle on the theme texture and a destination rectangle local to the window.
            var obNew = UIUtils.GetTileTemplate();
            TextureClips obTC = UIGlobals.UITheme.ClipManager;

            // Inner main background
            obNew.TilePosLocal = new Rectangle(obTC.tile_size, obTC.tile_size, cWidth - (obTC.tile_size * 2), cHeight - (obTC.tile_size * 2));
            obNew.TileClipArea[0] = obTC.win_center;
            obList.Add(obNew);


            Point RightSidePos = new Point(0, obTC.tile_size);
            Point BottomSidePos = new Point(this.cWidth - obTC.tile_size, obTC.tile_size);
            Point LeftSidePos = new Point(obTC.tile_size, 0);
            Point RightBottomPos = new Point(obTC.tile_size, this.cHeight - obTC.tile_size);

            int iVerticalLength = this.cHeight - (obTC.tile_size * 2);
            int iHoriztonalLength = this.cWidth - (obTC.tile_size * 2);

            // One strip is added for the remainder. With tile_size 16 and cHeight 300, the
            // vertical length is 268 and the step is 32, so 268 / 32 + 1 gives 9 strips: eight
            // full ones (256 px) plus one of 12 px. If the length divides exactly, the last strip
            // is 0 px high.
            int iVCount = (iVerticalLength / (obTC.tile_size * iTileMult)) + 1;
            int iHCount = (iHoriztonalLength / (obTC.tile_size * iTileMult)) + 1;


            // Vertically height tiles
            for (var iIndex = 0; iIndex < iVCount; iIndex++)
            {
                GUITextureTile obNewL = UIUtils.GetTileTemplate();
                GUITextureTile obNewR = UIUtils.GetTileTemplate();

                // Physical vertical sides
                obNewL.TilePosLocal = new Rectangle(
                    RightSidePos.X,
                    RightSidePos.Y + (obTC.tile_size * iTileMult * iIndex),
                    obTC.tile_size,
                    obTC.tile_size * iTileMult);

                obNewR.TilePosLocal = new Rectangle(
                    BottomSidePos.X,
                    BottomSidePos.Y + (obTC.tile_size * iTileMult * iIndex),
                    obTC.tile_size,
                    obTC.tile_size * iTileMult);

                obNewL.TileClipArea[0] = obTC.border_l;
                obNewR.TileClipArea[0] = obTC.border_r;

                if (iIndex == iVCount - 1)
                {
                    int iVerticalRemainder = iVerticalLength % (obTC.tile_size * iTileMult);

                    // Source and destination heights are both cut to the remainder, so the border
                    // texture is cropped one-to-one rather than squashed.
                    obNewL.TileClipArea[0].Height = iVerticalRemainder;
                    obNewL.TilePosLocal.Height = iVerticalRemainder;
                    obNewR.TileClipArea[0].Height = iVerticalRemainder;
                    obNewR.TilePosLocal.Height = iVerticalRemainder;
                }

                obList.Add(obNewL);
                obList.Add(obNewR);
            }

            // Horizontal width
            for (var iIndex = 0; iIndex < iHCount; iIndex++)
            {
                GUITextureTile obNewT = UIUtils.GetTileTemplate();
                GUITextureTile obNewB = UIUtils.GetTileTemplate();

                // Physical horizontal sides
                obNewT.TilePosLocal = new Rectangle(
                    LeftSidePos.X + ((obTC.tile_size * iTileMult) * iIndex),
                    LeftSidePos.Y,
                    obTC.tile_size * iTileMult,
                    obTC.tile_size
                );

                obNewB.TilePosLocal = new Rectangle(
                    RightBottomPos.X + ((obTC.tile_size * iTileMult) * iIndex),
                    RightBottomPos.Y,
                    obTC.tile_size * iTileMult,
                    obTC.tile_size
                );

                if (WinShowTitleBar)
                {
                    // With a title bar, the top row shows the bar graphic instead of the plain
                    // border, and the top corners change to match.
                    obNewT.TileClipArea[0] = obTC.wbar_main;
                }
                else
                {
                    obNewT.TileClipArea[0] = obTC.border_t;
                }

                obNewB.TileClipArea[0] = obTC.border_b;

                if (iIndex == iHCount - 1)
                {
                    int iHorizontalRemainder = iHoriztonalLength % (obTC.tile_size * iTileMult);

                    obNewT.TileClipArea[0].Width = iHorizontalRemainder;
                    obNewT.TilePosLocal.Width = iHorizontalRemainder;
                    obNewB.TileClipArea[0].Width = iHorizontalRemainder;
                    obNewB.TilePosLocal.Width = iHorizontalRemainder;
                }

                obList.Add(obNewT);
                obList.Add(obNewB);
            }

            // Four corners
            GUITextureTile cTopL, cTopR, cBotL, cBotR;
            cTopL = UIUtils.GetTileTemplate();
            cTopR = UIUtils.GetTileTemplate();
            cTopL.TilePosLocal = new Rectangle(RightSidePos.X, 0, obTC.tile_size, obTC.tile_size);
            cTopR.TilePosLocal = new Rectangle(BottomSidePos.X, 0, obTC.tile_size, obTC.tile_size);

            if (WinShowTitleBar)
            {
                cTopL.TileClipArea[0] = obTC.wbar_left;
                cTopR.TileClipArea[0] = obTC.wbar_right;
            }
            else
            {
                cTopL.TileClipArea[0] = obTC.corner_tl;
                cTopR.TileClipArea[0] = obTC.corner_tr;
            }

            obList.Add(cTopL);
            obList.Add(cTopR);

            cBotL = UIUtils.GetTileTemplate();
            cBotR = UIUtils.GetTileTemplate();
            cBotL.TilePosLocal = new Rectangle(RightSidePos.X, this.cHeight - obTC.tile_size, obTC.tile_size, obTC.tile_size);
            cBotL.TileClipArea[0] = obTC.corner_bl;
            cBotR.TilePosLocal = new Rectangle(BottomSidePos.X, this.cHeight - obTC.tile_size, obTC.tile_size, obTC.tile_size);
            cBotR.TileClipArea[0] = obTC.corner_br;
            obList.Add(cBotL);
            obList.Add(cBotR);

            // cTileCount must equal the array length, because RenderTiles_Update and Draw loop up
            // to cTileCount rather than RenderTiles.Length.
            this.RenderTiles = obList.ToArray();
            this.cTileCount = obList.Count;

            // Update all tiles in local coordinates into viewer cartesian coordinates
            RenderTiles_Update(false);

            // Same for all children controls
            foreach (IUIControl o in this.win_controls.Values)
            {
                o.RenderTiles_Generate();
            }
        }

        /// <summary>
        /// Update all on screen area by window position. Window position is already absolute set during CalculateRenderArea()
        /// </summary>
        public void RenderTiles_Update(bool IncChildren = true)
        {
            // Absolute position is the local position plus the window offset. A local (16,16) on a
            // window at (100,50) lands at (116,66). cAbsLeft and cAbsTop must be current first,
            // through CalculateRenderArea.
            for (var iIndex = 0; iIndex < this.cTileCount; iIndex++)
            {
                this.RenderTiles[iIndex].TilePosAbs = this.RenderTiles[iIndex].TilePosLocal;
                this.RenderTiles[iIndex].TilePosAbs.X += this.cAbsLeft;
                this.RenderTiles[iIndex].TilePosAbs.Y += this.cAbsTop;
            }

            // Same for all children controls
            if (IncChildren)
            {
                foreach (IUIControl obControl in this.win_controls.Values /*visibility doesnt affect update tile coordinates*/)
                {
                    obControl.RenderTiles_Update(true);
                }
            }
        }

        public virtual void Update(GameTime gTime)
        {
            foreach (IUIControl o in this.win_controls.Values)
                o.Update(gTime);
        }

        public void UpdateHoverChildCount(int increment)
        {
            cHoverChildCount += increment;
        }

        /// <summary>
        /// Returns true to claim the hover. The bounds test is strict, so a pointer exactly on an
        /// edge is outside. Children are still tested while cHoverChildCount is above zero, which
        /// lets them clear their own hover after the pointer leaves the window.
        /// </summary>
        public virtual bool InputTest_Hover(Point MousePos)
        {
            if (cVisible)
            {
                if (!UIGlobals.HoverTaken)
                {
                    // Check if mouse is within window boundry
                    if (MousePos.X > this.cAbsLeft && MousePos.X < this.cAbsRight && MousePos.Y > this.cAbsTop &&
                        MousePos.Y < this.cAbsBottom)
                    {
                        this.cHover = true;
                    }
                    else
                    {
                        this.cHover = false;
                    }

                    // send test to children, but only if a child is actually being hovered over (recycles bool from window Point test)
                    if (this.cHover || this.cHoverChildCount > 0)
                    {
                        foreach (IUIControl o in this.win_controls.Values)
                        {
                            o.InputTest_Hover(MousePos);
                        }
                    }

                    // return true to stop other windows from also highlighting controls if
                    // this window is selected, but no children, or no children were hovered over
                    return (this.cHover || this.cHoverChildCount > 0);
                }

                // no hover inside window, so turn all hovers off
                if (this.cHover || this.cHoverChildCount > 0)
                {
                    this.ForceChildHoverOff();
                }
            }
            return false;
        }

        public void ForceChildHoverOff()
        {
            this.cHover = false;

            foreach (IUIControl o in this.win_controls.Values)
            {
                o.ForceChildHoverOff();
            }
        }

        public virtual bool InputTest_Click(Point MousePos, bool ButtonLeft, bool ButtonUp)
        {
            // If manual move, act as first control so that it's guranteed top screen priority. 
            // Unfortunately GUI still trumps if your trying to use a GUI button to resize the window.
            if (this.cEnabled && this.cVisible)
            {
                // Dragging this window, or resizing window
                // Pre-test is this window actuall focused, else IsDragging could be left true by other windows RELEASE (as this and other childrens are being checked)
                if ((this.cHover || this.IsDragging || this.IsResizeH || this.IsResizeW))
                {
                    // Move window to top screen ordering
                    if (WinZOrder != 0)
                    {
                        // A WinZOrder of 0 is treated as already in front.
                        UIGlobals.EventManager.InvokeFormBringToFront(this);
                    }

                    // The title-bar band is the top tile_size pixels. The left press must be
                    // inside this band to start a drag.
                    if ((MousePos.Y < this.cTop + UIGlobals.UITheme.ClipManager.tile_size))
                    {
                        if (this.WinShowTitleBar && ButtonLeft && !ButtonUp)
                        {
                            // Drag by title bar
                            this.DragOffSet = new Point(MousePos.X - this.cLeft, MousePos.Y - this.cTop);
                            // DragOffSet keeps the grab point, so the window moves with the cursor
                            // rather than jumping its corner onto it.
                            this.IsDragging = UIGlobals.DragOrResize = true;
                            return true;
                        }
                        else if (ButtonUp) // always release noselect windows
                        {
                            this.IsDragging = UIGlobals.DragOrResize = false;

                            // Close (X) button is special.
                            // As it is a child of this window and is part of the title bar rather than
                            // occupying the work area space, it must be checked here for a close event.
                            if (this.WinCanClose && this.win_button_close.InputTest_Click(MousePos, ButtonLeft, ButtonUp))
                            {
                                return true;
                            }
                        }
                    }
                    else if (this.WinCanResize)
                    {
                        // Resize window from bottom
                        if (this.IsResizeH == false)
                        {
                            // Once set, each resize flag stays set until a button-up. The zone is
                            // the last 10 px inside the bottom edge and the right edge.
                            this.IsResizeH = (MousePos.Y > (this.cAbsBottom - 10));
                        }
                        if (this.IsResizeW == false)
                        {
                            this.IsResizeW = (MousePos.X > (this.cAbsRight - 10));
                        }

                        if (ButtonLeft && !ButtonUp)
                        {
                            if (this.IsResizeH || this.IsResizeW)
                            {
                                this.DragOffSet = new Point(MousePos.X - this.cLeft - this.cWidth + 10, MousePos.Y - this.cTop - this.cHeight + 10);
                                UIGlobals.DragOrResize = true;
                                return true;
                            }
                        }

                        if (ButtonUp) // cancel Up regardless
                        {
                            this.IsResizeW = this.IsResizeH = UIGlobals.DragOrResize = false;
                        }
                    }
                }

                // if hovering this window, or hvoering on AnyChildren
                if (this.cHover || this.cHoverChildCount > 0)
                {
                    // Collected so controls don't have to waste time recalculating it
                    this.AbsoluteClickLocation = MousePos;

                    // Test controls in reverse order, highest control first.
                    foreach (IUIControl o in this.win_controls.Values.Reverse())
                    {
                        if (o.InputTest_Click(MousePos, ButtonLeft, ButtonUp))
                        {
                            return true;
                        }
                    }

                    // A click inside the window that hits no child is still consumed.
                    return this.cHover;
                }
            }
            return false;
        }

        public bool InputTest_Drag(Point MousePos)
        {
            // Check for dragging this window
            if (IsDragging)
            {
                // Dragging only moves cTop and cLeft. The size is unchanged, so the tiles are
                // repositioned, not regenerated.
                this.cLeft = MousePos.X - this.DragOffSet.X;
                this.cTop = MousePos.Y - this.DragOffSet.Y;

                // if off top of screen, pin to top of screen
                if (this.cTop < UIGlobals.scr_y_min)
                {
                    this.cTop = UIGlobals.scr_y_min;
                }
                if (MousePos.Y < UIGlobals.scr_y_min)
                {
                    IsDragging = false;
                }

                // if off bottom of screen, pin to bottom of screen
                if (this.cTop > UIGlobals.scr_y_max)
                {
                    this.cTop = UIGlobals.scr_y_max;
                }
                if (MousePos.Y > UIGlobals.scr_y_max)
                {
                    IsDragging = false;
                }

                if (!IsDragging)
                {
                    UIGlobals.DragOrResize = false;
                }

                // recalculate positional attributes until valid, recalculate render tiles
                this.CalculateRenderArea(true);
                this.RenderTiles_Update(true);
                return true;
            }

            // Resizing controls with drag
            if ((this.IsResizeH || this.IsResizeW))
            {
                // Allow making taller or wider, but not both right now, since dragging aborts once mouse not hovering ontop of window.

                if (this.IsResizeW)
                {
                    this.cWidth = (MousePos.X - this.cLeft) + this.DragOffSet.X;
                    // Size cannot go below cMinWidth or cMinHeight. No upper limit is applied.
                    if (this.cWidth < this.cMinWidth)
                    {
                        this.cWidth = this.cMinWidth;
                    }
                }

                if (this.IsResizeH)
                {
                    this.cHeight = (MousePos.Y - this.cTop) + this.DragOffSet.Y;
                    if (this.cHeight < this.cMinHeight)
                    {
                        this.cHeight = this.cMinHeight;
                    }
                }

                // recalculate positional attributes until valid, recalculate render tiles
                this.RenderTiles_Generate();
                this.CalculateRenderArea(true);
                this.RenderTiles_Update(true);

                return true;
            }

            // A child can claim the drag only when this window is neither moving nor resizing.
            foreach (IUIControl obControl in this.win_controls.Values)
            {
                if (obControl.InputTest_Drag(MousePos))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Default action when an item is dragged and dropped onto this control. Only child controls
        /// that return a drag type other than 'none' will generate this event
        /// </summary>
        /// <param name="cSource"></param>
        /// <param name="cTarget"></param>
        public virtual void DragDrop_DropAction(IUIControl cSource, IUIControl cTarget) { }


        /// <summary>
        /// Process Keyboard input, specific to this window.
        /// Most keyboard input actions will occur in the global keybind.cs intercept class.
        /// </summary>
        /// <param name="KeyValue"></param>
        /// <param name="enKeyType"></param>
        public virtual void Input_Keyboard(Keys KeyValue, Enum_CharType enKeyType)
        {
            // Nothing happens without a focused control. Tab moves focus to the next TabIndex and
            // wraps, and every other key goes to the focused control.
            if (cVisible && WinInputFocus != null)
            {
                if (KeyValue == Keys.Tab)
                {
                    WinInputFocus = GetNextTabControl(WinInputFocus.TabIndex);
                }
                else
                {
                    WinInputFocus.Input_Keyboard(KeyValue, enKeyType);
                }
            }
        }

        public virtual void Draw()
        {
            if (cVisible)
            {
                // Tiles, title and every child draw inside one begin/end pair, so children must
                // not end the batch themselves.
                UIGlobals.SpriteBatch_Begin(false);

                // Render window background and boundries
                for (var iIndex = 0; iIndex < this.cTileCount; iIndex++)
                {
                    UIGlobals.SpriteBatchAlpha.Draw(
                        UIGlobals.UITheme.Texture_GUI.GetTexture,
                        this.RenderTiles[iIndex].TilePosAbs,
                        this.RenderTiles[iIndex].TileClipArea[0],
                        Color.White);
                }

                // Render Window Title Text
                if (this.WinShowTitleBar)
                {
                    if (this.cEnabled)
                    {
                        UIGlobals.SpriteBatchText.DrawString(cFont.GetFont, this.cText, this.win_title_pos, this.cText_ColorEnabled);
                    }
                    else
                    {
                        UIGlobals.SpriteBatchText.DrawString(cFont.GetFont, this.cText, this.win_title_pos,
                            this.cText_ColorDisabled);
                    }
                }

                // Render all UI controls
                foreach (IUIControl obControl in this.win_controls.Values)
                {
                    obControl.Draw();
                }

                UIGlobals.SpriteBatch_End(false);
            }
        }

        public virtual void DrawRenderTargets()
        {
            if (cVisible)
            {
                // Render all child render targets
                foreach (IUIControl obControl in this.win_controls.Values)
                    obControl.DrawRenderTargets();
            }
        }

        public virtual void OnWindowOpen() { }

        /// <summary>
        /// Only raises Event_OnCloseRequest. Hiding or removing the window is left to whoever
        /// handles it.
        /// </summary>
        public virtual void Window_CloseRequest(IUIControl source)
        {
            Event_OnCloseRequest?.Invoke(this);
        }

        public virtual void OnWindowClosed() { }
        public virtual void OnWindowLostFocus()
        {
            // WinInputFocus is not cleared, so the same control still holds focus within the
            // window afterwards.
            if (WinInputFocus != null)
            {
                WinInputFocus.Event_OnLostFocus?.Invoke(WinInputFocus);
            }
            WinHasInputFocus = false;

            Event_OnLostFocus?.Invoke(this);
        }

        public virtual void OnWindowGainedFocus()
        {
            WinHasInputFocus = true;

            Event_OnGainFocus?.Invoke(this);
        }

        /// <summary>
        /// Every child must be a UIControl, because the foreach casts each value. This returns the
        /// first control whose TabIndex is above lastTabIndex, otherwise the lowest one. With
        /// indexes 1, 3 and 5, going from 3 gives 5 and going from 5 gives 1. A second control
        /// sharing index 3 is skipped when leaving 3.
        /// </summary>
        private IUIControl GetNextTabControl(int lastTabIndex)
        {
            List<UIControl> obControls = new List<UIControl>();
            foreach (UIControl o in win_controls.Values)
            {
                o.GetAllTabControls(ref obControls);
            }

            // no controls
            if (obControls.Count == 0)
            {
                return null;
            }

            UIControl[] TabOrdered = obControls.OrderBy(o => o.TabIndex).ToArray();
            foreach (UIControl o in TabOrdered)
            {
                if (o.TabIndex > lastTabIndex)
                {
                    return o;
                }
            }

            // got to the end of the tabbing tree, go back to first element
            return TabOrdered[0];
        }
        #endregion Window Base Methods
    }
}
