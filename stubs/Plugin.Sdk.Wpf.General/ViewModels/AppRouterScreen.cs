// Stand-in for the UI kit's router screen: the window in which the plugin shows its view models.
using System.Windows;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.ViewModels
{
    public class AppRouterScreen : IScreen
    {
        public AppRouterScreen(Window view)
        {
            View = view;
        }

        public RoutingState Router { get; } = new RoutingState();

        /// <summary>
        /// The window that shows the screen; view models close it, or use its Dispatcher.
        /// </summary>
        public Window View { get; }

        /// <summary>
        /// Hides the window that shows the view model.
        /// </summary>
        public void Hide(IRoutableViewModel viewModel)
        {
            View.Hide();
        }
    }
}
