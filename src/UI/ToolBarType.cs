namespace UI
{
    public enum ToolBarType { All, Top, Bottom }

    /// <summary>
    /// What the arrows do on the tool bar's own; these stages have no such action.
    /// </summary>
    public enum ArrowActionType { None }
}
