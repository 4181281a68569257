using System.Windows;

namespace intelliPaper.Regedit
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Wired to Startup in App.xaml but empty, so MainWindow opens through StartupUri alone.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
        }
    }
}
