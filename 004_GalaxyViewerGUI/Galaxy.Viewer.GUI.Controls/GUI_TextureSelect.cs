/*
 * Builds a fixed 75x140 block with a header label, a 75x75 preview image and a "Change" button
 * along the bottom. The three child controls are created and attached only in AddedToParent, so
 * Lab_Header, ImagePreview and But_Edit are null before this control is added to a parent.
 */
using Galaxy.Viewer.GUI.Controls;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.GUI.Controls
{
    public class GUI_TextureSelect : UIControl
    {

        public string HeaderText { get; private set; }
        public GUI_Label Lab_Header;
        public GUI_ImageBox ImagePreview;
        public GUI_Button But_Edit;

        public GUI_TextureSelect(string header):base(string.Empty)
        {
            HeaderText = header;
            cWidth = 75;
            cHeight = 140;
        }

        public override void AddedToParent()
        {
            Lab_Header = new GUI_Label(HeaderText);
            Lab_Header.cFont = UIGlobals.UITheme.Font_Small;
            Lab_Header.cTextHAlign = UICHorizontalAlign.Centre;
            Lab_Header.SetAnchorLeftRight(0, 0);
            Lab_Header.SetAnchorTop(0, 20);
            
            ImagePreview = new GUI_ImageBox(UIGlobals.UITheme.Texture_GUI.GetTexture,
                UIGlobals.UITheme.ClipManager.transp_checker, true, false);
            // The preview sits 25 pixels down, below the 20-pixel header plus a 5-pixel gap.
            ImagePreview.SetAnchorDefault(0, 25, 75, 75);

            But_Edit = new GUI_Button("Change", ButtonType.standard, null);
            But_Edit.SetAnchorLeftRight(0, 0);
            But_Edit.SetAnchorBottom(00, 32);

            Controls_AddChild(ImagePreview);
            Controls_AddChild(But_Edit);
            Controls_AddChild(Lab_Header);
        }

        /// <summary>
        /// Moves the block to left and top while keeping the size from the constructor.
        /// </summary>
        public void SetSpecialAnchor(int left, int top)
        {
            SetAnchorDefault(left, top, cWidth, cHeight);
        }
    }
}
