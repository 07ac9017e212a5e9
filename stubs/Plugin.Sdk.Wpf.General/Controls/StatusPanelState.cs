// Stand-in for the UI kit's status panel states.
namespace Plugin.Sdk.Wpf.Controls
{
    public enum StatusPanelState
    {
        NotChecked,
        Success,
        Error
    }
}
