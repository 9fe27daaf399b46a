/*
 * Enumerations shared across the GUI for button kinds, cursors, text alignment, tile states,
 * message box options, window layering and state, key character classes, drag and drop roles and
 * directory entries. Each member has an explicit value, so the numbers stay fixed even if members
 * are reordered.
 */
namespace Galaxy.Viewer.GUI
{
    /// <summary>
    /// Control type enumeration
    /// </summary>
    public enum ButtonType:int
    {
        standard=0,
        menu_head=1,
        win_close=2,
        win_min=3,
        bar_close=4,
        bar_min=5,
        num_scr_u=6,
        num_scr_d=7
    }

    public enum CursorType : short
    {
        CursorDefault=0,
        CursorWait=1,
        CursorDragDrop=2
    }

    #region Enumeration
    public enum UICVerticalAlign : short
    {
        Top=0,
        Middle=1,
        Bottom=2
    }

    public enum UICHorizontalAlign : short
    {
        Left = 0,
        Centre = 1,
        Right = 2
    }

    /// <summary>
    /// Selects which colour a control uses in each state; for example, GUI_TabPanelGroup sets a
    /// colour for all four states on each side button.
    /// </summary>
    public enum UITileType : int
    {
        Default=0,
        Hover=1,
        Disabled=2,
        Selected=3
    }

    public enum Enum_MsgBoxResult:int
    {
        Cancel=0,
        Ok=1,
        No=2,
        Yes=3
    }

    public enum Enum_MsgBoxButtons:int
    {
        OkOnly=0,
        OkCancel=1,
        YesNo=2
    }

    public enum GUI_WinZType:short
    {
        win_bar=0,
        win_msg=1,
        win_modal=2,
        win_pop_note=3,
        win_general=4
    }

    public enum Enum_WindowState:int
    {
        Normal=0,
        Maximized =1,
        Minimized =2
    }

    public enum Enum_CharType:short
    {
        Unknown=0,
        Alpha=1,
        Numeric=2
    }

    /// <summary>
    /// Both (3) has the same numeric value as Source (1) combined bitwise with Target (2).
    /// </summary>
    public enum Enum_DDType: short
    {
        None = 0,
        Source = 1,
        Target = 2,
        Both = 3
    }

    public enum Enum_DirectoryItem:short
    {
        Drive=0,
        Folder=1,
        File=2
    }
    
    #endregion
}
