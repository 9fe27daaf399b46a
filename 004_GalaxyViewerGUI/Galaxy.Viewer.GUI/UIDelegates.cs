/*
 * Signatures for the events raised by controls and windows, plus those used by number scrollers
 * and tree view items.
 */
using System;

namespace Galaxy.Viewer.GUI
{
    /// <summary>
    /// Receives the control that raised the event, such as the clicked button or the panel that was
    /// shown.
    /// </summary>
    public delegate void Delegate_ControlEvent(IUIControl source);
    public delegate void Delegate_WindowEvent(UIWindow cWin);
}

namespace Galaxy.Viewer.GUI.Controls
{
    public delegate void Delegate_NumScrollEvent(IUIControl source, float increment);
    public delegate void Delegate_TreeViewItemRename(Guid itemID, string newText);
    public delegate void Delegate_TreeViewItemToggle(Guid itemID, bool IsOpen);
}
