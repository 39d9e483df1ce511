/*
 * Supplies the help screen's back command, which is built on its first read and, when run, calls
 * SiteService.BackView with no checks of its own.
 */
using PublishingManager5.Tool;

namespace PublishingManager5
{
    public class HelpViewModel:BaseViewModel
    {

        private RelayCommand _BackCommand;

        public RelayCommand BackCommand
        {
            get { 
                if(_BackCommand == null)
                {
                    _BackCommand = new RelayCommand(Back);
                }
                return _BackCommand;
            }
            set
            {

                _BackCommand = value;

                RaisePropertyChanged();
            }
        }
        private void Back(object parameter)
        {
            SiteService.BackView();
        }
    }
}
