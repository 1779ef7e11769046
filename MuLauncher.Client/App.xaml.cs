using System.Windows;

namespace MuLauncher.Client
{
    public partial class App : Application
    {
    }
}
