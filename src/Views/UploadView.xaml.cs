namespace PublishingManager5.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for UploadView.xaml
    /// </summary>
    public partial class UploadView : UserControl
    {
        public UploadView()
        {
            InitializeComponent();
        }
    }
}
