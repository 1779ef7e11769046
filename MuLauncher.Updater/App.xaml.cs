using System.Windows;

namespace MuLauncher.Updater
{
    public partial class App : Application
    {
    }
}
