/*
 * Shows a titled text message with an OK button, plus a second button for any button type other
 * than OK-only, and reports the pressed button through a callback. Callers may set the reference
 * id and passback object, which land in the shared MessageBoxArgs, before Show opens the window.
 * Button_Clicked turns the clicked caption into a result, hands that args object to the callback
 * if one was supplied, then closes the window.
 */
using System;
using Microsoft.Xna.Framework;
using Galaxy.Viewer.GUI.Theme;
using Galaxy.Viewer.GUI.Controls;

namespace Galaxy.Viewer.GUI
{
	class Form_MessageBox : UIWindow
	{
		static internal string form_name = "frmMsgBox";
		readonly private Delegate_MsgBoxEvent Event_CallBack;

		private MessageBoxArgs MsgEventArgs { get; }

		/// <summary>
		/// Values set here only reach the callback if set before a button is clicked.
		/// </summary>
		internal Guid SetCallbackRef { set => MsgEventArgs.MessageBoxRef = value; }
		internal object SetPassbackObject { set => MsgEventArgs.PassBackObject = value; }

		internal Form_MessageBox(string strTitle, string strText, Enum_MsgBoxButtons enButtons, Delegate_MsgBoxEvent CallBack) : base(false)
		{
			MsgEventArgs = new MessageBoxArgs();
			Event_CallBack = CallBack;

			cName = form_name;
			cText = strTitle;

			cWidth = 500;
			cHeight = 175;
			cLeft = UIGlobals.ScreenHalfWidth - 250;
			cTop = cHeight; //Fancy animate in.
			WinZType = GUI_WinZType.win_msg;
			WinShowTitleBar = true;

			GUI_Label obLabel = new GUI_Label(strText)
			{
				cTextVAlign = UICVerticalAlign.Middle,
				cTextHAlign = UICHorizontalAlign.Centre,
				cEnableTextWrap = true
			};

			obLabel.SetAnchorLeftRight(20, 20);
			obLabel.SetAnchorTop(20, 60);

			Controls_AddChild(obLabel);

			CreateButtons(enButtons);

			CalculateRenderArea(true);
			RenderTiles_Generate();
		}

		private void CreateButtons(Enum_MsgBoxButtons enButtons)
		{
			//Define buttons for all types..
			GUI_Button obButtonA = new GUI_Button("OK", ButtonType.standard, Button_Clicked);
			obButtonA.SetAnchorRight(20, 100);
			obButtonA.SetAnchorBottom(15, 32);
			Controls_AddChild(obButtonA);

			//Cancel and OK button needs anchor right adjustment..(We center two buttons)
			GUI_Button obButtonB = null;
			// With two buttons, the first is pushed 110 further from the right edge (100 button
			// width plus a 10 gap), so the pair sits side by side.
			if (enButtons != Enum_MsgBoxButtons.OkOnly)
			{
				obButtonB = new GUI_Button("Cancel", ButtonType.standard, Button_Clicked);
				obButtonB.SetAnchorRight(20, 100);
				obButtonB.SetAnchorBottom(15, 32);
				obButtonA.cRight += 110;
				Controls_AddChild(obButtonB);
			}

			//Rename the buttons for Yes/No MessageBox Types..
			if(enButtons == Enum_MsgBoxButtons.YesNo)
			{
				// obButtonB is not null here, because YesNo is not OkOnly.
				obButtonA.cText = "Yes";
				obButtonB.cText = "No";
			}
		}

		internal void Show()
		{
			Manager.GUI.Form_Open(this);
		}

		private void Button_Clicked(IUIControl source)
		{
			// The result comes from the caption text, so "Yes" becomes "yes" and maps to Yes;
			// "Cancel", or any unmatched caption, falls to the default.
			switch (source.cText.ToLower())
			{
				case "ok":
					MsgEventArgs.MessageBoxResult = Enum_MsgBoxResult.Ok;
					break;
				case "yes":
					MsgEventArgs.MessageBoxResult = Enum_MsgBoxResult.Yes;
					break;
				case "no":
					MsgEventArgs.MessageBoxResult = Enum_MsgBoxResult.No;
					break;
				default:
					MsgEventArgs.MessageBoxResult = Enum_MsgBoxResult.Cancel;
					break;
			}

			//Send Event..
			if (Event_CallBack != null)
			{
				Event_CallBack(MsgEventArgs);
			}

			Manager.GUI.Form_Close(this);
		}
	}

	class MessageBoxArgs : EventArgs
	{
		internal Enum_MsgBoxResult MessageBoxResult { get; set; }
		internal Guid MessageBoxRef { get; set; }
		internal object PassBackObject { get; set; }

		internal MessageBoxArgs()
		{
			MessageBoxRef = Guid.Empty;
			// Cancel is the result until a click overwrites it.
			MessageBoxResult = Enum_MsgBoxResult.Cancel;
			PassBackObject = null;
		}
	}
}
