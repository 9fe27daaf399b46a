/*
 * Provides a container that can optionally draw the default background and carries an OptionEnum
 * value, which defaults to -1. ShuntCombos reorders the children so that combo selectors come
 * first.
 */
using System.Collections.Generic;

namespace Galaxy.Viewer.GUI.Controls
{
    public class GUI_Panel : UIControl
    {
        #region PROPERTIES

        private bool RenderBackground;
        public int OptionEnum;

        #endregion PROPERTIES
        #region CONSTRUCTOR

        public GUI_Panel(string strText, bool RenderBG, int optionEnum = -1) : base(strText)
        {
            RenderBackground = RenderBG;
            OptionEnum = optionEnum;
        }

        #endregion CONSTRUCTOR
        #region FUNCTIONS

        public override void RenderTiles_Generate()
        {
            if (RenderBackground == true)
            {
                RenderTiles_Default(false);
            }

            base.RenderTiles_Generate();
        }

        /// <summary>
        /// The dictionary is rebuilt by inserting the combo selectors and then every other child
        /// under their original keys, so lookups by index still work and only the insertion order
        /// changes.
        /// </summary>
        public void ShuntCombos()
        {
            Dictionary<int, IUIControl> newIndex = new Dictionary<int, IUIControl>();
            foreach (var o in cChildControls)
            {
                if (o.Value is GUI_ComboSelect)
                {
                    newIndex.Add(o.Key, o.Value);
                }
            }

            foreach (var o in cChildControls)
            {
                if ((o.Value is GUI_ComboSelect) == false)
                {
                    newIndex.Add(o.Key, o.Value);
                }
            }

            cChildControls = newIndex;
        }

        #endregion FUNCTIONS
    }
}
