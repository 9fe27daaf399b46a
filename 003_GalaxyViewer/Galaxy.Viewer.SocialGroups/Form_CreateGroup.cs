/*
 * Builds a fixed-size dialog where the user enters a name and description for a new social group,
 * checks both lengths locally, then passes them to the social-groups manager along with a
 * per-window request ID. While the request is pending the window is disabled. CreateError is the
 * route back: it shows a message and re-enables the window.
 */
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Galaxy.Common.Utils;
using System;

namespace Galaxy.Viewer.SocialGroups
{
	internal class Form_CreateGroup : UIWindow
	{
		internal static string form_name = "CreateGroup";
		private GUI_Button Button_Close;
		private GUI_Button Button_Create;
		private GUI_TextBox Texbox_Name;
		private GUI_TextMultiEdit Texbox_Description;

		/// <summary>
		/// Generated once per window, so pressing Create again after an error resends the same ID.
		/// </summary>
		readonly Guid RequestID;

		internal Form_CreateGroup() : base(false)
		{
			RequestID = Guid.NewGuid();
			cName = form_name;
			cText = "Create New Social Group";
			cWidth = 400;
			cHeight = 300;
			// Centers the 400x300 window by subtracting half its height and half its width from
			// the screen midpoint.
			cTop = UIGlobals.ScreenHalfHeight - 150;
			cLeft = UIGlobals.ScreenHalfWidth - 200;
			WinCanResize = false;
			WinShowTitleBar = true;
			WinSingleInstance = true;

			Create_Controls();
			CalculateRenderArea(true);
			RenderTiles_Generate();
		}

		private void Create_Controls()
		{
			Texbox_Name = new();
			Texbox_Name.SetAnchorTop(20, 20);
			Texbox_Name.SetAnchorLeftRight(10, 10);
			Texbox_Name.MaxLength = 100;
			Texbox_Name.PlaceholderText = "Group Name";

			Texbox_Description = new(true);
			Texbox_Description.SetAnchorTop(50, 150);
			Texbox_Description.SetAnchorLeftRight(10, 10);

			Button_Close = new("Close", ButtonType.standard, ButtonEvent_Cancel);
			Button_Create = new("Create", ButtonType.standard, ButtonEvent_Create);
			Button_Close.SetAnchorRight(120, 100);
			Button_Close.SetAnchorBottom(10, 32);
			Button_Create.SetAnchorRight(10, 100);
			Button_Create.SetAnchorBottom(10, 32);

			Controls_AddChild(Button_Close);
			Controls_AddChild(Button_Create);
			Controls_AddChild(Texbox_Name);
			Controls_AddChild(Texbox_Description);
		}

		public override void Window_CloseRequest(IUIControl source)
		{
			Manager.GUI.Form_Close(this);
		}

		public void CreateError(Enum_NetworkResponse result)
		{
			string _msg = "Unable to create new social group";
			// Only NameExists gets a specific reason; every other response gets the generic
			// try-again text.
			if (result == Enum_NetworkResponse.NameExists)
				_msg += ". Group name is already taken";
			else
				_msg += ". Please try again later";

			Form_MessageBox form = new("Create Social Group", _msg, Enum_MsgBoxButtons.OkOnly, null);
			form.Show();
			// Re-enables the window that ButtonEvent_Create disabled, so the user can edit the
			// fields and retry.
			cEnabled = true;
		}

		#region "Button Events"

		private void ButtonEvent_Create(IUIControl source)
		{
			// Both texts need at least 10 characters, so a 9-character name such as "Explorers"
			// shows the message box instead of sending.
			if (Texbox_Name.cText.Length >= 10 && Texbox_Description.cText.Length >= 10)
			{
				// Disabling the window blocks a second submit until CreateError turns it back on.
				cEnabled = false;
				Manager.SocialGroups.RequestCreateGroup(RequestID, Texbox_Name.cText, Texbox_Description.cText);
			}
			else
			{
				Form_MessageBox form = new("Create Social Group", "Group name and description must both be at leased 10 characters", Enum_MsgBoxButtons.OkOnly, null);
				form.Show();
			}
		}

		private void ButtonEvent_Cancel(IUIControl source)
		{
			Window_CloseRequest(this);
		}

		#endregion
	}
}
