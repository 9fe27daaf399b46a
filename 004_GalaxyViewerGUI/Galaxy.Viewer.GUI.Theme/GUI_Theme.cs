/*
 * Holds the GUI's look: text, list item and button bar colours, a TextureClips instance, and slots
 * for the GUI texture and three fonts. The constructor sets the name, clip manager and every
 * colour. It leaves the texture and font fields unassigned, so they must be set before anything
 * reads them.
 */
using Galaxy.Common.Assets;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Galaxy.Viewer.GUI.Theme
{
    public class GUI_Theme
    {
        public Color TextColor_Heading;
        public Color TextColor_Enabled;
        public Color TextColor_Disabled;
        public Color TextColor_Hover;

        public string ThemeName { get; }
        public TextureClips ClipManager;


        // Theme Colours
        public Color ListItemColour_Enabled;
        public Color ListItemColour_Hover;
        public Color ListItemColour_Selected;

        public Color ButtonBarColor_Selected;
        public Color ButtonBarColor_Deselected;
        public Color ButtonBarColor_Hover;
        public Color ButtonBarColor_HoverSolid;

        public Asset_Texture Texture_GUI;
        public Asset_Font Font_Regular;
        public Asset_Font Font_Bold;
        public Asset_Font Font_Small;


        public GUI_Theme(string themeName)
        {

            ThemeName = themeName;
            ClipManager = new TextureClips();

            TextColor_Heading = Color.White;
            TextColor_Enabled = Color.Silver;
            TextColor_Disabled = new Color(75, 75, 75);
            TextColor_Hover = Color.White;
            
            // Multiplying a Color by a float scales all four channels, alpha included, so these
            // colours come out both darker and partly transparent.
            ListItemColour_Enabled = (new Color(75, 75, 75) * 0.5f);
            ListItemColour_Hover = (new Color(200, 200, 75)) * 0.35f;
            ListItemColour_Selected = (new Color(200, 200, 75)) * 0.25f;

            ButtonBarColor_Selected = new Color(0.6f, 0.6f, 1.0f) * 0.50f;
            ButtonBarColor_Hover = new Color(0.6f, 0.6f, 1.0f) * 0.60f;
            ButtonBarColor_Deselected = new Color(0.5f, 0.5f, 0.5f) * 0.25f;
            // Color is a struct, so this takes a copy of the scaled hover colour; setting only the
            // copy's alpha to 255 keeps the dimmed RGB but draws it opaque.
            ButtonBarColor_HoverSolid = ButtonBarColor_Hover;
            ButtonBarColor_HoverSolid.A = 255;
        }
    }
}
