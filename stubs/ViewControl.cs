// Stand-in for the host's base class of its views (windows target only, as WPF needs Windows).
using System.Windows.Controls;

namespace Finkit.ManicTime.Client.Main.Views
{
    public class ViewControl : UserControl
    {
    }
}
