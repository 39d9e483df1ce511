using System.ComponentModel;
using System.Windows;
using PublishingManager5.Tool;

namespace PublishingManager5
{
    /// <summary>
    /// Shows the MainViewModel's page; closing the window runs its close command.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            MainViewModel model = new MainViewModel();
            SiteService.RegisterWorkspace(model);
            DataContext = model;
        }

        /// <summary>
        /// The close command ends the program itself when it agrees, so the window stays open
        /// when the command returns.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            ((MainViewModel)DataContext).CloseCommand.Execute(null);
        }
    }
}
