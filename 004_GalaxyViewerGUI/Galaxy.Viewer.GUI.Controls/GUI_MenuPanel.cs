/*
 * Draws a drop-down or fly-out panel whose children are stacked vertically. It is as wide as its
 * widest caption plus 60 pixels, and never narrower than four tiles. It opens and closes through
 * IsOpen and ShowMenu. After the pointer leaves, it stays open for a 600 ms grace period counted
 * down in Update, unless its parent is still hovered. A click on a child with the button released
 * sets CloseNextFrame, and the next hover test then closes the whole tree through RootPanel.
 * Opening a panel that belongs to a menu bar notifies the bar, so other panels close.
 */
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.GUI.Controls
{
    public class GUI_MenuPanel : UIControl
    {
        private bool _isOpen;

        public int OpenWidth;
        public int OpenHeight;

        private float CloseDelay;
        /// <summary>
        /// Grace period in milliseconds, refilled while the panel is hovered and counted down by
        /// Update.
        /// </summary>
        private const int Const_CloseDelay = 600;

        public GUI_MenuBar ParentMenuBar;

        /// <summary>
        /// Top panel of a nested menu tree; it is this panel itself unless a GUI_MenuItem replaces
        /// it.
        /// </summary>
        internal GUI_MenuPanel RootPanel;

        private bool CloseNextFrame;

        #region PROPERTIES

        /// <summary>
        /// Only a change from closed to open notifies the menu bar; setting the same value again
        /// does nothing.
        /// </summary>
        public bool IsOpen { get { return _isOpen; } set { if (_isOpen != value) { _isOpen = value; if (ParentMenuBar != null && _isOpen) { ParentMenuBar.PanelOpened(this); } } } }

        #endregion PROPERTIES
        #region CONSTRUCTOR

        public GUI_MenuPanel() : base(string.Empty)
        {
            OpenWidth = UIGlobals.UITheme.ClipManager.tile_size * 4;
            cHeight = 32;

            RootPanel = this;
            ParentMenuBar = null;
        }

        #endregion CONSTRUCTOR
        #region FUNCTIONS

        /// <summary>
        /// Each child is placed below the previous one. Example: two 32-pixel items end up at tops
        /// 0 and 32, with OpenHeight 64.
        /// </summary>
        public override void Controls_AddChild(IUIControl obMenuItem)
        {
            obMenuItem.cTop = OpenHeight;
            OpenHeight += obMenuItem.cHeight;

            int itemWidth = (int)cFont.GetFont.MeasureString(obMenuItem.cText).X + 60;

            if (itemWidth > OpenWidth)
            {
                OpenWidth = itemWidth;
            }

            base.Controls_AddChild(obMenuItem);
        }

        /// <summary>
        /// Fly-outs from a menu item appear 2 pixels to the left of the item's right edge,
        /// top-aligned with it. Context menus and combo boxes also top-align, while other parents
        /// get the panel 2 pixels above their bottom edge. Every child is stretched to the panel
        /// width.
        /// </summary>
        public override void CalculateRenderArea(bool IncChildren = true)
        {
            cWidth = OpenWidth;
            cHeight = OpenHeight;
            if (cParent is GUI_MenuItem)
            {
                cAbsLeft = cParent.cAbsRight - 2;
            }
            else
            {
                cAbsLeft = cParent.cAbsLeft;
            }

            if (cParent is GUI_ContextMenu || cParent is GUI_ComboSelect || cParent is GUI_MenuItem)
            {
                cAbsTop = cParent.cAbsTop;
            }
            else
            {
                cAbsTop = cParent.cAbsBottom - 2;
            }

            cAbsBottom = cAbsTop + OpenHeight;
            cAbsRight = cAbsLeft + OpenWidth;

            if (IncChildren == true)
            {
                foreach (IUIControl o in cChildControls.Values)
                {
                    o.cWidth = OpenWidth;
                    o.CalculateRenderArea();
                }
            }
        }

        public override void RenderTiles_Generate()
        {
            RenderTiles_Default(ParentMenuBar != null);

            base.RenderTiles_Generate();
        }

        /// <summary>
        /// Clicks reach children only while the panel is open and a child is hovered; a release
        /// sets CloseNextFrame.
        /// </summary>
        public override bool InputTest_Click(Point MousePos, bool ButtonLeft, bool ButtonUp)
        {
            if (IsOpen == true && cHoverChildCount > 0)
            {
                foreach (IUIControl o in cChildControls.Values)
                {
                    if (o.InputTest_Click(MousePos, ButtonLeft, ButtonUp) == true)
                    {
                        CloseNextFrame = ButtonUp;
                        return true;
                    }
                }
            }

            return false;
        }

        public override void Update(GameTime gTime)
        {
            base.Update(gTime);
            if (IsOpen == true && CloseDelay > 0)
            {
                CloseDelay -= (float)gTime.ElapsedGameTime.TotalMilliseconds;
            }
        }

        public override bool InputTest_Hover(Point MousePos)
        {
            if (cEnabled == true && cVisible == true)
            {
                if (IsOpen == true)
                {
                    if (CloseNextFrame == true)
                    {
                        RootPanel.ForceChildHoverOff();
                    }
                    else
                    {
                        base.InputTest_Hover(MousePos);

                        if (cHover == false && cHoverChildCount == 0)
                        {
                            if (cParent.cHover == false && CloseDelay < 0)
                            {
                                ShowMenu(false);
                            }
                            else
                            {
                                cHover = true;
                            }
                        }
                        else
                        {
                            CloseDelay = Const_CloseDelay;
                        }
                    }
                }
                else if (cHover == true)
                {
                    RootPanel.ForceChildHoverOff();
                }

                // The result is true only when the panel and at least one child are hovered.
                return cHover == true && cHoverChildCount > 0;
            }

            return false;
        }

        public override void Draw()
        {
            if (IsOpen == true)
            {
                base.Draw_Background();
                Draw_Children();
            }
        }

        /// <summary>
        /// The assignment toggles IsOpen first, then ShowMenu applies the new value and resets the
        /// delay or the hover.
        /// </summary>
        public void MenuButtonClicked(IUIControl source)
        {
            ShowMenu(IsOpen = !IsOpen);
        }

        public void ShowMenu(bool openMenu)
        {
            IsOpen = openMenu;

            if (IsOpen == true)
            {
                CloseDelay = Const_CloseDelay;
            }
            else
            {
                cHover = false;
            }
        }

        /// <summary>
        /// Closes this panel and clears the pending close before the base class clears child hover.
        /// </summary>
        public override void ForceChildHoverOff()
        {
            IsOpen = false;
            CloseNextFrame = false;
            base.ForceChildHoverOff();
        }

        #endregion FUNCTIONS
    }
}
