namespace PublishingManager5.Views
{
    /// <summary>
    /// Interaction logic for SummaryGrid.xaml
    /// </summary>
    public partial class SummaryGrid
    {
        /// <summary>
        /// The view holds only an empty grid; the constructor just loads the XAML.
        /// </summary>
        public SummaryGrid()
        {
            InitializeComponent();
        }
    }
}
