// Stand-in for the UI kit's theme service: the host creates it with its theme and registers it.
using System.Windows;

namespace Plugin.Sdk.Wpf.Services
{
    public class ResourceService
    {
        private readonly ResourceDictionary _theme;

        public ResourceService(ResourceDictionary theme)
        {
            _theme = theme;
        }

        /// <summary>
        /// Merges the theme into the given resources.
        /// </summary>
        public void SetTheme(ResourceDictionary resources)
        {
            resources.MergedDictionaries.Add(_theme);
        }
    }
}
