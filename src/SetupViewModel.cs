using PublishingManager5.Tool;

namespace PublishingManager5
{
    /// <summary>
    /// View model for the settings screen. Like EmailSetupViewModel, its properties write straight
    /// into Properties.Settings.Default; Save persists them and Cancel reloads the stored values.
    /// Both go back to the page that opened it.
    /// </summary>
    public class SetupViewModel : BaseViewModel
    {
        /// <summary>
        /// Index in the StartAs list: 0 starts the upload at once, 1 starts it paused.
        /// </summary>
        public int StartAs
        {
            get { return Properties.Settings.Default.StartPaused ? 1 : 0; }
            set
            {
                Properties.Settings.Default.StartPaused = value == 1;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Index in the BackupOption list: 0 keeps no backup, 1 copies the files into Backup.
        /// </summary>
        public int BackupOption
        {
            get { return Properties.Settings.Default.BackupUpload ? 1 : 0; }
            set
            {
                Properties.Settings.Default.BackupUpload = value == 1;
                RaisePropertyChanged();
            }
        }

        private RelayCommand _SaveCommand;

        public RelayCommand SaveCommand
        {
            get
            {
                if (_SaveCommand == null)
                {
                    _SaveCommand = new RelayCommand(Save);
                }
                return _SaveCommand;
            }
            set { _SaveCommand = value; RaisePropertyChanged(); }
        }

        private RelayCommand _CancelCommand;

        public RelayCommand CancelCommand
        {
            get
            {
                if (_CancelCommand == null)
                {
                    _CancelCommand = new RelayCommand(Cancel);
                }
                return _CancelCommand;
            }
            set { _CancelCommand = value; RaisePropertyChanged(); }
        }

        private void Save(object parameter)
        {
            Properties.Settings.Default.Save();
            SiteService.BackView();
        }

        private void Cancel(object parameter)
        {
            Properties.Settings.Default.Reload();
            SiteService.BackView();
        }
    }
}
