namespace PublishingManager5
{
    /// <summary>
    /// One task of the upload run as the upload page shows it: a row of the task list and a tile.
    /// </summary>
    public class TaskViewModel : BaseViewModel
    {
        private TaskType _TaskType;

        /// <summary>
        /// Task type that this tile stands for.
        /// </summary>
        public TaskType TaskType
        {
            get { return _TaskType; }
            set { _TaskType = value; RaisePropertyChanged(); }
        }

        private int _CompletePercentage;

        /// <summary>
        /// Percentage of the task's files handled.
        /// </summary>
        public int CompletePercentage
        {
            get { return _CompletePercentage; }
            set { _CompletePercentage = value; RaisePropertyChanged(); }
        }

        private string _TaskStatus;

        /// <summary>
        /// Status text of the task.
        /// </summary>
        public string TaskStatus
        {
            get { return _TaskStatus; }
            set { _TaskStatus = value; RaisePropertyChanged(); }
        }

        private string _ProgressText;

        /// <summary>
        /// Progress text, such as the file being handled.
        /// </summary>
        public string ProgressText
        {
            get { return _ProgressText; }
            set { _ProgressText = value; RaisePropertyChanged(); }
        }

        private string _TileMessage;

        /// <summary>
        /// Message shown on the tile.
        /// </summary>
        public string TileMessage
        {
            get { return _TileMessage; }
            set { _TileMessage = value; RaisePropertyChanged(); }
        }

        private bool _IsOn;

        /// <summary>
        /// True once the task has started.
        /// </summary>
        public bool IsOn
        {
            get { return _IsOn; }
            set { _IsOn = value; RaisePropertyChanged(); }
        }

        private System.Windows.Media.Color _TileColor;

        /// <summary>
        /// Colour of the tile.
        /// </summary>
        public System.Windows.Media.Color TileColor
        {
            get { return _TileColor; }
            set { _TileColor = value; RaisePropertyChanged(); }
        }

        private string _ImagePath;

        /// <summary>
        /// Pack path of the tile's image.
        /// </summary>
        public string ImagePath
        {
            get { return _ImagePath; }
            set { _ImagePath = value; RaisePropertyChanged(); }
        }
    }
}
