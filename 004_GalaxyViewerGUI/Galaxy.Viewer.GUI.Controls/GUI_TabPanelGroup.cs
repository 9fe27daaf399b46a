/*
 * Builds a tabbed area: a vertical strip of side buttons, held in SB_Panel, where each button is
 * paired with a content panel to its right. CreateNewPanel adds one button and one hidden panel
 * per call and records the pair by their cIndex values. A click on a button, or a call to
 * SetPanelVisible, runs Button_ShowPanel. It shows only the paired panel, marks only that button
 * as selected and then raises Event_PanelSelected with the shown panel.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Galaxy.Viewer.GUI.Controls
{
    public class GUI_TabPanelGroup : UIControl
    {
        /// <summary>
        /// Maps a button's cIndex to its panel's cIndex. Button_ShowPanel looks it up by key, while
        /// SetPanelVisible scans it by value.
        /// </summary>
        private readonly Dictionary<int, int> ButtonToPanelIndex;
        /// <summary>
        /// Top of the next button; with a button size of 40, the buttons land at 0, 40 and 80.
        /// </summary>
        private int ButtonYOffset;
        private readonly int SideButtonSize;
        private readonly GUI_Panel SB_Panel;
        private readonly int MarginTop;
        private readonly int MarginBottom;
        public Delegate_ControlEvent Event_PanelSelected;
        internal int SelectedIndex { get; private set; }

        public GUI_TabPanelGroup(int buttonSize, int topMargin, int bottomMargin, int rightMargin):base(string.Empty)
        {
            MarginTop = topMargin;
            MarginBottom = bottomMargin;
            ButtonToPanelIndex = new Dictionary<int, int>();
            SideButtonSize = buttonSize;
            SetAnchorLeftRight(0, rightMargin);
            SetAnchorTopBottom(0, 0);
            // SB_Panel is only attached to this control in AddedToParent.
            SB_Panel = new GUI_Panel(string.Empty, false, -1);
            SB_Panel.SetAnchorLeft(10, SideButtonSize);
            SB_Panel.SetAnchorTopBottom(MarginTop,MarginBottom);
        }

        public override void AddedToParent()
        {
            Controls_AddChild(SB_Panel);
        }

        public GUI_Panel CreateNewPanel(string buttonText, int extraBottomMargin, Rectangle icoClip,int optionEnum = -1)
        {
            var nb = new GUI_ListViewItem(buttonText);
            nb.SetAnchorLeft(0, SideButtonSize);
            nb.SetAnchorTop(ButtonYOffset, SideButtonSize);
            ButtonYOffset += SideButtonSize;
            nb.Event_OnClick += Button_ShowPanel;
            
             nb.SetColour(UITileType.Default, UIGlobals.UITheme.ButtonBarColor_Deselected);
             nb.SetColour(UITileType.Hover, UIGlobals.UITheme.ButtonBarColor_Hover);
             nb.SetColour(UITileType.Disabled, UIGlobals.UITheme.ButtonBarColor_Deselected);
             nb.SetColour(UITileType.Selected, UIGlobals.UITheme.ButtonBarColor_Selected);
             nb.cFont = UIGlobals.UITheme.Font_Bold;
             nb.cTextVAlign = UICVerticalAlign.Bottom; 

            SB_Panel.Controls_AddChild(nb);
            nb.SetIcon(UIGlobals.UITheme.Texture_GUI, icoClip, 32,15);

            var np = new GUI_Panel(string.Empty,false,optionEnum);
            // The panel starts 15 pixels past the button strip and stops 5 pixels from the right
            // edge.
            np.SetAnchorLeftRight(SideButtonSize+15, 5);
            np.SetAnchorTopBottom(MarginTop, MarginBottom+extraBottomMargin);
            // A new panel stays hidden until its button is chosen.
            np.cVisible = false;
            
            Controls_AddChild(np);
            // Dictionary.Add throws if the same button cIndex is recorded twice.
            ButtonToPanelIndex.Add(nb.cIndex, np.cIndex);

            return np;
        }

        private void Button_ShowPanel(IUIControl source)
        {
            // Throws KeyNotFoundException if the source is not a mapped button.
            SelectedIndex = ButtonToPanelIndex[source.cIndex];
            foreach (IUIControl cT in cChildControls.Values)
            {
                // SB_Panel is also a GUI_Panel child, so it is skipped here; otherwise it would be
                // hidden along with the button strip.
                if (cT is GUI_Panel && cT.cIndex != SB_Panel.cIndex)
                {
                    cT.cVisible = cT.cIndex == SelectedIndex;
                }
            }

            foreach (IUIControl cT in SB_Panel.cChildControls.Values)
            {
                cT.cSelected = cT.cIndex == source.cIndex;
            }

            // Passes the shown panel, not the clicked button.
            Event_PanelSelected?.Invoke(cChildControls[SelectedIndex]);
        }

        /// <summary>
        /// Finds the button paired with panelIndex and reuses the click path. An unknown index
        /// changes nothing.
        /// </summary>
        public void SetPanelVisible(int panelIndex)
        {
            
            foreach (var pair in ButtonToPanelIndex)
            {
                if (pair.Value == panelIndex)
                {
                    Button_ShowPanel(SB_Panel.cChildControls[pair.Key]);
                    return;
                }
            }

        }
    }
}
