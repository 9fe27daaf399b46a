using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.GUI.Controls
{
    // Control containing threaded controls for selecting an option from a list, similar to a standard combobox
    public class GUI_ComboSelect : UIControl
    {
        private GUI_MenuPanel mMenuPanel;
        public GUI_MenuItem SelectedOption;
        private int StartTop;

        public GUI_ComboSelect() : base (string.Empty) { }

        public override void CalculateRenderArea(bool IncChildren = true)
        {
            // mMenuPanel exists only after the first AddComboOption. Every override here assumes
            // at least one option has been added.
            mMenuPanel.OpenWidth = cWidth;
            base.CalculateRenderArea(IncChildren);
        }

        public override void RenderTiles_Generate()
        {
            GUITextureTile arrowTile = UIUtils.GetTileTemplate();
            arrowTile.TilePosLocal = new Rectangle(cWidth - 20, 0, 16, 32);
            arrowTile.TileClipArea[0] = UIGlobals.UITheme.ClipManager.cbo_updown_arrows;
            RenderTiles = new[] { arrowTile };
            cTileCount = 1;

            base.RenderTiles_Generate();
            
            RenderTiles_Update();
            // This reapplies the current selection so the offset and arrow match it after tiles
            // are rebuilt. false keeps the change event from firing during generation.
            SetSelected(SelectedOption, false);
        }

        /// <summary>
        /// Add an option to this combo 
        /// </summary>
        /// <param name="optionItem">Option to add to the combo</param>
        /// <param name="ChangeEvent">Event to fire on selection</param>
        /// <param name="selected">If true, will override default to select this item.</param>
        public void AddComboOption(GUI_MenuItem optionItem, Delegate_ControlEvent ChangeEvent, bool selected = false)
        {
            // The first option creates the panel and records cTop as the anchor for every later
            // shift in SetSelected.
            if (cChildControls.Count == 0)
            {
                mMenuPanel = new GUI_MenuPanel();
                Controls_AddChild(mMenuPanel);
                StartTop = cTop;
            }
            
            mMenuPanel.Controls_AddChild(optionItem);
            optionItem.Event_OnClick += ComboOptionClicked;
            optionItem.Event_OnReturn += ChangeEvent;
            // The first option added becomes the default. A later option passed with selected =
            // true replaces it.
            if (SelectedOption == null | selected) SelectedOption = optionItem;
        }
        
        public override bool InputTest_Hover(Point MousePos)
        {
            // While closed, only the selected option's row reacts to hover.
            return mMenuPanel.IsOpen ? base.InputTest_Hover(MousePos) : SelectedOption.InputTest_Hover(MousePos);
        }

        public override bool InputTest_Click(Point MousePos, bool ButtonLeft, bool ButtonUp)
        {
            // Clicks reach the selected row only while closed. An open panel is handled through
            // ExternalClickTest instead.
            return cEnabled && cVisible && !mMenuPanel.IsOpen && SelectedOption.InputTest_Click(MousePos, ButtonLeft, ButtonUp);
        }

        /// <summary>
        /// External Mouse Down input test. Used to close an open combobox without activating another control underneath.
        /// </summary>
        /// <param name="MousePos">Mouse Position Start Vector</param>
        /// <param name="ButtonLeft">Key code for desired mouse button</param>
        /// <param name="ButtonUp">Has the button been released within this update?</param>
        public bool ExternalClickTest(Point MousePos, bool ButtonLeft, bool ButtonUp)
        {
            if (cEnabled && cVisible && mMenuPanel.IsOpen && mMenuPanel.InputTest_Click(MousePos, ButtonLeft, ButtonUp))
            {
                cHover = false;
                return true;
            }
            return false;
        }

        private void ComboOptionClicked(IUIControl source)
        {
            // Each option click toggles the panel. The selection changes only on the click that
            // closes it, so the first click on the row opens the list.
            mMenuPanel.ShowMenu(!mMenuPanel.IsOpen);
            if (!mMenuPanel.IsOpen) SetSelected(source as GUI_MenuItem);
        }

        public void SetSelected(GUI_MenuItem optionItem, bool triggerEvent = true)
        {
            ForceChildHoverOff();
            SelectedOption = optionItem;
            // This shifts the control up by the option's offset in the panel, so the chosen row
            // sits at the original position. For example, StartTop 100 and option cTop 64 give
            // cTop 36.
            cTop = StartTop - SelectedOption.cTop;
            RenderTiles[0].TilePosLocal = new Rectangle(cWidth - 20, SelectedOption.cTop, 16, 32);
            CalculateRenderArea();
            RenderTiles_Update();

            // When triggerEvent is true, the option needs a non-null ChangeEvent, because its
            // handler is invoked directly.
            if (triggerEvent) SelectedOption.Event_OnReturn(SelectedOption);
        }

        public void SetSelected(int opIndex, bool triggerEvent = true)
        {
            foreach (GUI_MenuItem option in mMenuPanel.cChildControls.Values)
            {
                // If no option has this OptionEnum, the current selection is left unchanged.
                if (option.OptionEnum != opIndex) continue;
                SetSelected(option, triggerEvent);
                return;
            }
        }

        /// <summary>
        /// Standard draw. Draws the background and top-level selected option menu.
        /// </summary>
        public override void Draw()
        {
            // The open drawer is drawn only by Draw_External, so it can be drawn in a separate
            // pass.
            if (mMenuPanel.IsOpen) return;
            SelectedOption.Draw();
            Draw_Background();
        }

        /// <summary>
        /// External draw. Draws the open drawer portion of a combobox if open.
        /// </summary>
        public void Draw_External()
        {
            if(mMenuPanel.IsOpen) mMenuPanel.Draw();
        }
    }
}
