/*
 * Backs the login form, filling the user name, password and manifest path from
 * ApplicationParameters whenever the field here is empty, and runs a login command that checks
 * those fields in order. When all three are present it clears the error, switches the site to an
 * UploadViewModel created on first use and, unless the StartPaused setting is on, starts it at
 * once. Setting the user name or manifest path writes the value back to ApplicationParameters as
 * well. The password setter keeps the value only in this object.
 */
using PublishingManager5.Tool;

namespace PublishingManager5
{
    public class LoginViewModel : BaseViewModel
    {
        private string _UserName;

        public string UserName
        {
            get {
                if (string.IsNullOrEmpty(_UserName))
                {
                    _UserName = ApplicationParameters.UserName;
                }
                return _UserName; }
            set { 
                
                _UserName = value;
                ApplicationParameters.UserName = value;
                RaisePropertyChanged();
            }
        }
        private string _Password;

        public string Password
        {
            get {
                // The setter does not write back to ApplicationParameters, so after the password
                // is set to an empty string the next read returns ApplicationParameters.Password
                // again.
                if (string.IsNullOrEmpty(_Password))
                {
                    _Password = ApplicationParameters.Password;
                }
                return _Password; }
            set { _Password = value;

            RaisePropertyChanged();
            }
        }
        
        
        private string _ManifestPath;

        public string ManifestPath
        {
            get {

                if (string.IsNullOrEmpty(_ManifestPath))
                {
                    _ManifestPath = ApplicationParameters.ManifestPath;
                }
                return _ManifestPath; }
            set { 
                
                _ManifestPath = value;
                ApplicationParameters.ManifestPath = value;
                RaisePropertyChanged();
            }
        }
        private string _ErrorMessage = "";

        public string ErrorMessage
        {
            get { return _ErrorMessage; }
            set { 
                _ErrorMessage = value;
                RaisePropertyChanged();
            }
        }


        private RelayCommand _LoginCommand;

        public RelayCommand LoginCommand
        {
            get {
                if (_LoginCommand == null)
                {
                    _LoginCommand = new RelayCommand(Login);
                }
                return _LoginCommand; }
            set { 
                
                _LoginCommand = value;
                RaisePropertyChanged();
            }
        }

        private UploadViewModel _UploadViewModel;

        public UploadViewModel UploadViewModel
        {
            get
            {
                if (_UploadViewModel == null)
                {
                    _UploadViewModel = new UploadViewModel();
                }
                return _UploadViewModel; }
            set { 
                
                _UploadViewModel = value;
                RaisePropertyChanged();
            }
        }
        

        private void Login(object parmameter)
        {
            // Only the first failing check sets ErrorMessage. Because the getters fall back to
            // stored parameters, a field left blank in the form can still pass here.
            if (string.IsNullOrEmpty(UserName) || string.IsNullOrEmpty(Password))
            {
                ErrorMessage = "Please enter username and passowrd";
            }
            else if (string.IsNullOrEmpty(ManifestPath))
            {
                ErrorMessage = "Please select a manifest file";
            }
            else
            {
                ErrorMessage = "";
                // The view is switched before Run is called, so the upload screen is shown even
                // when StartPaused leaves the upload idle.
                SiteService.ChangeView(UploadViewModel);

                if (!Properties.Settings.Default.StartPaused)
                {
                    UploadViewModel.Run();
                }
            }
        }
    }
}
