using System.Windows;

namespace PublishingManager5
{
    /// <summary>
    /// Reads the command line (manifest path, user name, password) and shows the main window.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            ApplicationParameters.IsStandAlone = e.Args.Length == 0;
            if (e.Args.Length > 0)
            {
                ApplicationParameters.ManifestPath = e.Args[0];
            }
            if (e.Args.Length > 1)
            {
                ApplicationParameters.UserName = e.Args[1];
            }
            if (e.Args.Length > 2)
            {
                ApplicationParameters.Password = e.Args[2];
            }
            new MainWindow().Show();
        }
    }
}
