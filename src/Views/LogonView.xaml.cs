namespace PublishingManager5.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Win32;

    /// <summary>
    /// Interaction logic for LogonView.xaml
    /// </summary>
    public partial class LogonView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LogonView"/> class.
        /// </summary>
        public LogonView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The dialog opens with the given file name filled in and lists only .txt files. If the
        /// user cancels, the path box is left unchanged.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {

            // Create OpenFileDialog 
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            // Set filter for file extension and default file extension 
            dlg.FileName = "System.Manifest";
            dlg.DefaultExt = ".txt";
            dlg.Filter = "Text documents (.txt)|*.txt";


            // Display OpenFileDialog by calling ShowDialog method 
            bool? result = dlg.ShowDialog();
            // Get the selected file name and display in a TextBox 
            if (result == true)
            {
                ManifestPath.Text = dlg.FileName;
                ManifestPath.Focus();
            }
            
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password cannot be data-bound, so the value is copied by hand when OK is
            // clicked.
            ApplicationParameters.Password = this.Password.Password;
        }

        
    }
}
