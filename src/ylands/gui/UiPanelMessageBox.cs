namespace ylands.gui
{
    /// <summary>
    /// The canvas's message box panel: a panel of the panel stack, so while it is shown it holds
    /// the input focus like any other panel.
    /// </summary>
    public class UiPanelMessageBox : CGUIPanel
    {
    }
}
