namespace PublishingManager5.Views
{
    using System.Windows.Controls;
    /// <summary>
    /// Interaction logic for HelpView.xaml
    /// </summary>
    public partial class HelpView : UserControl
    {
        /// <summary>
        /// This only loads the XAML layout. No event handlers are attached here.
        /// </summary>
        public HelpView()
        {
            InitializeComponent();
        }
    }
}
