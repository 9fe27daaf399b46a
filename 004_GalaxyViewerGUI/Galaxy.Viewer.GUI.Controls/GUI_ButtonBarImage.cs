using System.Collections.Generic;
using Microsoft.Xna.Framework; 
using Microsoft.Xna.Framework.Graphics;

namespace Galaxy.Viewer.GUI.Controls
{
    // Control containing a series of image buttons, linked labels display on mouse over.
    public class GUI_ButtonBarImage : UIControl
    {
        /// <summary>
        /// Buttons are square; ButtonHalfSize must stay half of ButtonSize, because PositionLabel
        /// uses it to centre each label over its button.
        /// </summary>
        private static readonly int ButtonSize = 30;
        private static readonly int ButtonHalfSize = 15;

        private readonly int MarginTop;
        private int NextH;
        public readonly Dictionary<int, GUI_Label> ButtonLabelLinks;

        /// <summary>
        /// Create a container for a set of Image Buttons
        /// </summary>
        /// <param name="top">Distance from top of screen/parent container</param>
        /// <param name="topMargin">Top margin for label above</param>
        /// <param name="bottomMargin">Bottom margin for buttons</param>
        public GUI_ButtonBarImage(int top, int topMargin, int bottomMargin) : base(string.Empty)
        {
            MarginTop = topMargin;
            ButtonLabelLinks = new Dictionary<int, GUI_Label>();
            
            SetAnchorLeftRight(10, 10);
            // The bar's height holds the label band above, one row of buttons and the bottom
            // margin. For example, topMargin 25 and bottomMargin 5 give 25 + 5 + 30 = 60.
            SetAnchorTop(top, topMargin + bottomMargin + ButtonSize);
        }

        /// <summary>
        /// Add a new button - expands the button control to fit.
        /// </summary>
        /// <param name="hoverText">Text for the hover tooltip</param>
        /// <param name="iconClip">Clip area for the icon</param>
        /// <param name="buttonEvent">Event to trigger on button click</param>
        public void AddButton(string hoverText, Rectangle iconClip, Delegate_ControlEvent buttonEvent)
        {
            GUI_ListViewItem nButton = new GUI_ListViewItem(string.Empty);
            nButton.Event_OnClick += buttonEvent;
            nButton.Event_OnHoverChanged += OnButtonHoverChanged;

            nButton.SetAnchorDefault(NextH, MarginTop, ButtonSize, ButtonSize);
            // Buttons run left to right with a 5-pixel gap, so the third button starts at 70.
            NextH += ButtonSize + 5;

            nButton.SetColour(UITileType.Default, UIGlobals.UITheme.ButtonBarColor_Deselected);
            nButton.SetColour(UITileType.Hover, UIGlobals.UITheme.ButtonBarColor_Hover);
            nButton.SetColour(UITileType.Disabled, UIGlobals.UITheme.ButtonBarColor_Deselected);
            nButton.SetColour(UITileType.Selected, UIGlobals.UITheme.ButtonBarColor_Selected);

            Controls_AddChild(nButton);
            nButton.SetIcon(UIGlobals.UITheme.Texture_GUI, iconClip, 16, 0);

            GUI_Label nLabel = new GUI_Label(hoverText);
            nLabel.ShowBackground = true;
            nLabel.cVisible = false;
            nLabel.cTextHAlign = UICHorizontalAlign.Centre;

            Controls_AddChild(nLabel);

            PositionLabel(nButton, nLabel);
            nLabel.SetColour(UITileType.Default, UIGlobals.UITheme.ButtonBarColor_HoverSolid);

            // The key is read after Controls_AddChild, and the hover handler looks labels up by
            // the same cIndex. Dictionary.Add throws if that index is already present.
            ButtonLabelLinks.Add(nButton.cIndex, nLabel);
        }

        private void OnButtonHoverChanged(IUIControl source)
        {
            var linkedLabel = ButtonLabelLinks[source.cIndex];
            if (source.cHover)
            {
                // The label is re-centred on every hover so it follows the button's current
                // position. The area and tiles are then rebuilt to match.
                PositionLabel(source, linkedLabel);
                CalculateRenderArea();
                RenderTiles_Update();
            }

            linkedLabel.cVisible = source.cHover;
        }

        private static void PositionLabel(IUIControl button, GUI_Label label)
        {
            int lWidth = UIUtils.CalculateTextWidth(label.cFont.GetFont, label.cText) + 20;
            float hWidth = lWidth / 2f;

            // This centres the label over the button. A text width of 80 gives lWidth 100 and
            // hWidth 50, so the label's left is the button's left + 15 - 50, that is, 35 pixels
            // further left.
            label.SetAnchorLeft(button.cLeft + ButtonHalfSize - (int) hWidth, lWidth);
            // The 25-pixel label ends exactly at the button's top edge.
            label.SetAnchorTop(button.cTop - 25, 25);
        }
        
        public override void Draw()
        {
            if (!cVisible) return;
            
            Draw_Background();
            Draw_Text();
            foreach (var control in cChildControls.Values)
            {
                // Hover labels are children too, but this loop skips them and draws only the
                // buttons.
                if (!(control is GUI_ListViewItem)) continue;
                control.Draw();
            }
        }
    }
}
