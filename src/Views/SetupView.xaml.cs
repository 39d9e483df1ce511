namespace PublishingManager5.Views
{
   
    /// <summary>
    /// Interaction logic for SetupView.xaml
    /// </summary>
    public partial class SetupView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// This only loads the XAML layout. No event handlers are attached here.
        /// </summary>
        public SetupView()
        {
            InitializeComponent();
        }
    }
}
