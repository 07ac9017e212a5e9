// Stand-in for the UI kit's touch input: a text box, whose Text binds.
using System.Windows.Controls;

namespace Plugin.Sdk.Wpf.Controls
{
    public class TouchInputWithDescription : TextBox
    {
    }
}
