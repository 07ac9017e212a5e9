// Stand-in for the UI kit's dialog service, which the host hands in.
namespace Plugin.Sdk.Wpf.Interfaces
{
    public interface IDialogService
    {
        /// <summary>
        /// Shows a message with one button that closes it.
        /// </summary>
        void ShowNotification(string title, string message, string buttonText);
    }
}
