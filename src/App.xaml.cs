/*
 * Opens the launcher by showing a new ChromiumActivity window when the application starts.
 */
using gta_launcher.components.classes;
using System.Windows;

namespace gta_launcher
{
    public partial class App : Application
    {
        private void OnStartup(object sender, StartupEventArgs e)
        {
            new ChromiumActivity().Show();
        }
    }
}
