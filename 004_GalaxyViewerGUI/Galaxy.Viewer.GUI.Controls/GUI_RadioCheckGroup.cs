using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Galaxy.Viewer.GUI.Controls
{
	/// <summary>
	/// GUI Control: Radio Check Groups
	/// 
	/// This GUI Class is designed to act as a container control for a group of Radio Check (GUI_CheckBox) boxes. Only one of the options
	/// will be displayed as checked at a time.
	/// </summary>
	public class GUI_RadioCheckGroup : UIControl
	{
		#region Class Variables

		/// <summary>
		/// Default left indent when adding new Check Boxes - this should keep text clear of the left edge and clearly visible as part of the group.
		/// </summary>
		private static readonly int CheckIndent = 10;

		/// <summary>
		/// Keyed by RadioIndex.
		/// </summary>
		private Dictionary<int, GUI_CheckBox> CheckBoxes;

		/// <summary>
		/// Index of the currently selected option
		/// </summary>
		/// <value>The get selected.</value>
		public int GetSelected {
			// -1 until the first option is added, then that option's index. No box is marked
			// selected until SetOption runs.
			get;
			private set;
		}

		#endregion

		#region Class Constructor

		public GUI_RadioCheckGroup(string strCaption, Delegate_ControlEvent onClick) : base(strCaption)
		{
			GetSelected = -1;
			this.cHeight = UIGlobals.UITheme.ClipManager.tile_size;
			CheckBoxes = new Dictionary<int, GUI_CheckBox>();

			if (onClick != null)
			{
				Event_OnClick = onClick;
			}

		} //CONSTRUCTOR End

		#endregion

		#region Class Update

		/// <summary>
		/// Called Automatically. This function sets a default anchor position for this control. This is useful as we cannot be sure this control
		/// even requires an anchor position. When a parent control adds this control to its collection, it can use this function to quickly set
		/// the screen position of this control... without having to explicity state it in code.
		/// </summary>
		public override void SetAnchorDefault(int left, int top, int width, int height)
		{
			// Width is forced to 0 and height kept. AddOption widens the group as options arrive.
			base.SetAnchorDefault(left, top, 0, this.cHeight);
		} //Function End

		/// <summary>
		/// Adds new option to the Check Group
		/// </summary>
		/// <param name="strCaption">String caption.</param>
		public int AddOption(string strCaption, int RadioValue = -1)
		{
			// Caption width plus 40 pixels for the box, plus the indent.
			int txtWidth = UIUtils.CalculateTextWidth(this.cFont.GetFont, strCaption) + 40 + CheckIndent;

			if (txtWidth > this.cWidth)
			{
				this.cWidth = txtWidth;
				// Existing options are widened to match the new group width.
				foreach (var ctrl in cChildControls.Values)
				{
					ctrl.cWidth = this.cWidth - CheckIndent;
				}
			}

			var tempCheck = new GUI_CheckBox(strCaption, true, OnCheckboxClick);
			// Placed at the current height, below the caption row and earlier options.
			tempCheck.SetAnchorDefault(CheckIndent, this.cHeight, this.cWidth, 0);
			this.Controls_AddChild(tempCheck);

			//Assign a RadioIndex 
			if (RadioValue > -1) {
				tempCheck.RadioIndex = RadioValue;
			} else {
				// Starts at the option count and skips taken keys. Example: keys {0, 5} give 2.
				int nextIndex = CheckBoxes.Count;
				while (CheckBoxes.ContainsKey(nextIndex)) {
					nextIndex++;
				}
				tempCheck.RadioIndex = nextIndex;
			}

			CheckBoxes.Add(tempCheck.RadioIndex, tempCheck);

			//Allocate space to accomodate new control...
			this.cHeight = UIGlobals.UITheme.ClipManager.tile_size * (this.cChildControls.Count + 1);

			if(GetSelected == -1) {
				GetSelected = tempCheck.RadioIndex;
			}

			return tempCheck.RadioIndex;
		} //Function End

		/// <summary>
		/// An unknown index returns false and leaves the selection unchanged.
		/// </summary>
		public bool SetOption(int index)
		{
			if (CheckBoxes.ContainsKey(index))
			{
				GetSelected = index;
				foreach (var box in CheckBoxes.Values)
				{
					box.cSelected = (box.RadioIndex == index);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Function to Deal with a Radio Option being clicked 
		/// </summary>
		/// <param name="source">The clicked radio option</param>
		private void OnCheckboxClick(IUIControl source) {
			var box = source as GUI_CheckBox;
			SetOption(box.RadioIndex);
			if (Event_OnClick != null) {
				Event_OnClick(this);
			}
		}

		#endregion
	}
}
