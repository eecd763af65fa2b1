using System.Windows;

namespace RssFluxWindow
{
    public partial class App : Application
    {
    }
}
