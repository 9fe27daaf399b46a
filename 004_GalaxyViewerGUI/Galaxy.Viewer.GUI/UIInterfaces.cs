using System;
using System.Diagnostics.CodeAnalysis;
using Galaxy.Common.Assets;
using Galaxy.Viewer.GUI.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Galaxy.Viewer.GUI
{
    /// <summary>
    /// Gives access to the system clipboard text.
    /// </summary>
    public interface IClipboard
    {
        void SetText(string text);
        string GetText();
    }

    /// <summary>
    /// Breaks the text of a control into wrapped lines.
    /// </summary>
    public interface ILineWrapper
    {
        bool DoLineReWrap { get; set; }
        WrapLine[] WrapLines(IUIControl parent);
    }

    /// <summary>
    /// Defines a standard UI control object.
    /// </summary>
    public interface IUIControl
    {
        //Root Properties
        /// <summary>
        /// The (system) generated unique identification of this control object. 
        /// </summary>
        int cIndex { get; set; }
        bool cEnabled { get; set; }
        bool cVisible { get; set; }
        /// <summary>
        /// GUI_TabPanelGroup sets this on every side button, so only the clicked one stays
        /// selected.
        /// </summary>
        bool cSelected { get; set; }
        bool cHover { get; set; }
        /// <summary>
        /// Kept in step by UpdateHoverChildCount, which adds the given increment.
        /// </summary>
        int cHoverChildCount { get; }
        int TabIndex { get; set; }
        Enum_DDType cDragType { get; }
        IUIWindow cParentWindow { get; set; }
        /// <summary>
        /// cParentWindow is the window and cParent the direct containing control. The two differ
        /// for nested controls.
        /// </summary>
        IUIControl cParent { get; set; }

        //Miscellaneous measurements
        /// <summary>
        /// The width of the control
        /// </summary>
        int cWidth { get; set; }
        /// <summary>
        /// The height of the control
        /// </summary>
        int cHeight { get; set; }

        //Relative to parent
        /// <summary>
        /// The distance in pixels from the top of the parent control or window
        /// </summary>
        int cTop { get; set; }
        /// <summary>
        /// The distance in pixels from the left of the parent control or window
        /// </summary>
        int cLeft { get; set; }

        /// <summary>
        /// The distance in pixels from the bottom of the parent control or window
        /// </summary>
        int cBottom { get; set; }
        /// <summary>
        /// The distance in pixels from the right of the parent control or window
        /// </summary>
        int cRight { get; set; }

        //Relative to application window
        int cAbsTop { get; set; }
        /// <summary>
        /// Measured from the application window rather than from the parent.
        /// </summary>
        int cAbsLeft { get; set; }
        int cAbsBottom { get; set; }
        int cAbsRight { get; set; }

        int cOffsetTop { get; }
        int cOffsetScrollY { get; set; }
        bool cRTContainer { get; set; }
        string cText { get; set; }
        Vector2 cTextOffset { get; set; }

        Asset_Font cFont { get; set; }
        /// <summary>
        /// Only horizontal alignment is exposed here. cTextVAlign is reached through the concrete
        /// control type.
        /// </summary>
        UICHorizontalAlign cTextHAlign { get; set; }

        /// <summary>
        /// Invoked when a left click occurs on this reference. 
        /// </summary>
        Delegate_ControlEvent Event_OnClick { get; set; }
        /// <summary>
        /// Invoked when a click is followed with another within a specified period.
        /// </summary>
        Delegate_ControlEvent Event_OnDoubleClick { get; set; }
        /// <summary>
        /// Invoked when the enter control is pressed.
        /// </summary>
        Delegate_ControlEvent Event_OnReturn { get; set; }
        /// <summary>
        /// Invoked when the cHover state has changed.
        /// </summary>
        Delegate_ControlEvent Event_OnHoverChanged { get; set; }
        Delegate_ControlEvent Event_OnLostFocus { get; set; }
        Delegate_ControlEvent Event_OnGainFocus { get; set; }

        /// <summary>
        /// If this control has been used to trigger an event (and by Event_OnDoubleClick), the sourced control object will be saved here.
        /// </summary>
        IUIControl ClickSource { get; set; }

        /// <summary>
        /// Permits the ability to attach control-specific context menus on click events.
        /// </summary>
        GUI_ContextMenu ContextMenu { get;set;}
        
		void Draw();
		void DrawRenderTargets();
		void Update(GameTime gTime);
		/// <summary>
		/// IncChildren defaults to true, so a call with no argument also covers the children.
		/// </summary>
		void CalculateRenderArea(bool IncChildren=true);
        void RenderTiles_Generate();
        void RenderTiles_Update(bool IncChildren = true);
		/// <summary>
		/// After this call, the child's cIndex is the key in the parent's child list.
		/// GUI_TabPanelGroup relies on that when it looks up panels and buttons.
		/// </summary>
		void Controls_AddChild(IUIControl obControl);
		void Controls_RemoveChild(IUIControl obControl);
		/// <summary>
		/// Hook run on attachment. GUI_TextureSelect builds its children here, and
		/// GUI_TabPanelGroup attaches its button panel here.
		/// </summary>
		void AddedToParent();
		void ForceChildHoverOff();
        void UpdateHoverChildCount(int increment);
        bool InputTest_Hover(Point MousePos);
        bool InputTest_Drag(Point MousePos);
        bool InputTest_Click(Point MousePos, bool ButtonLeft, bool ButtonUp);
        /// <summary>
        /// enKeyType classifies the key as Alpha, Numeric or Unknown.
        /// </summary>
        void Input_Keyboard(Keys KeyValue, Enum_CharType enKeyType);
    }

    /// <summary>
    /// Defines an item shown in a list view control.
    /// </summary>
    public interface IUIListViewItem : IComparable<IUIListViewItem>
    {
        /// <summary>
        /// Comparable so that list items can be sorted. The ordering is defined by each
        /// implementation.
        /// </summary>
        object ListItemTag { get; set; }
        Guid ListItemRef { get; set; }
        string ListSortTag { get; set; }
        int ListSortBias { get; set; }
        int ListItemHeight { get; }
        /// <summary>
        /// Read-only here, although IUIControl lets cIndex be set.
        /// </summary>
        int cIndex { get; }
        bool cSelected { get; set; }

        void SetColour(UITileType RTileMode, Color newColour);
        void SetTextColour(UITileType RTileMode, Color newColour);

        /// <summary>
        /// These members share names and types with IUIControl, so a class implementing both
        /// interfaces satisfies them with one declaration.
        /// </summary>
        Delegate_ControlEvent Event_OnClick { get; set; }
        Delegate_ControlEvent Event_OnDoubleClick { get; set; }
        Delegate_ControlEvent Event_OnHoverChanged { get; set; }

        /// <summary>
        /// The overall width of the item.
        /// </summary>
        int cWidth { get; }
        /// <summary>
        /// Offset for position in parent control
        /// </summary>
        int cLeft { get; set; }
        /// <summary>
        /// Offset for position in parent control
        /// </summary>
        int cTop { get; set; }

        /// <summary>
        /// Same signature as in IUIControl, so one method implements both interfaces.
        /// </summary>
        void CalculateRenderArea(bool IncChildren = true);
    }

    /// <summary>
    /// Defines a standard UI window object.
    /// </summary>
    public interface IUIWindow
    {
        string cName { get; }
        bool WinShowTitleBar { get; set; }
        /// <summary>
        /// No setter here, unlike WinCanResize. Whether the window can close is fixed by the
        /// implementing window.
        /// </summary>
        bool WinCanClose { get; }
        bool WinCanResize { get; set; }
        bool WinSingleInstance { get; set; }
        GUI_WinZType WinZType { get; set; }
        int WinZOrder { get; set; }
        IUIControl WinInputFocus { get; set; }
        bool WinHasInputFocus { get; set; }
        Point AbsoluteClickLocation { get; set; }

        void ScreenResize();
        void OnWindowOpen();
        void OnWindowClosed();
        void OnWindowLostFocus();

        /// <summary>
        /// Performs drag and drop actions
        /// </summary>
        void DragDrop_DropAction(IUIControl cSource, IUIControl cTarget);

        int GetNextControlIndex { get; }
    }
	
}
