using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;



namespace PublishingManager5
{
    /// <summary>
    /// This chooses the first page and exposes that page's close command.
    /// </summary>
    public class MainViewModel : BaseViewModel
    {
        #region Properties
        Stack<object> _ViewStack;
        public Stack<object> ViewStack
        {
            get { 
                if (_ViewStack == null)
                {
                    _ViewStack = new Stack<object>();
                }
                return _ViewStack; 
            }
            set { _ViewStack = value; RaisePropertyChanged(); }
        }

        private object _Content;
        /// <summary>
        /// Get or set Content
        /// </summary>
        public object Content
        {
            get 
            {
                if (_Content == null)
                {
                    // Pages are chosen in priority order: the upload view when all start parameters
                    // are present, then login, then email setup.
                    if (HasManifestParameter())
                    {
                        //Open main page, if parameter has correct data.
                        UploadViewModel model = new UploadViewModel();
                        _Content = model;
                        // The window's close action is taken from whichever page is shown.
                        CloseCommand = model.CloseCommand;
                        
                        // While _DisableStartWithPause is set, the StartPaused setting is not
                        // consulted and the upload starts at once.
                        if(_DisableStartWithPause)
                        {
                            model.Run();
                        }
                        else
                        {
                            if (!PublishingManager5.Properties.Settings.Default.StartPaused)
                            {
                                model.Run();
                            }
                        }
                        
                    }
                    else if (SetupEmail())
                    {
                        //Open login page. This page is second priority to open.
                        LoginViewModel login = new LoginViewModel();
                        CloseCommand = login.UploadViewModel.CloseCommand;
                        _Content = login;
                    }
                    else
                    {
                        //Open email setup page. This page is last priority to open.
                        EmailSetupViewModel model = new EmailSetupViewModel();
                        _Content = model;
                        CloseCommand = model.CancelCommand;
                    }
                    
                }
                return _Content;
            }

            set { _Content = value; RaisePropertyChanged(); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Check the parameters from user. 
        /// The method is called to decide to open login view or upload view in first running.
        /// </summary>
        /// <returns></returns>
        public bool HasManifestParameter()
        {
            
            bool IsManifestPathEmpty = string.IsNullOrEmpty(ApplicationParameters.ManifestPath);
            bool IsUserNameEmpty = string.IsNullOrEmpty(ApplicationParameters.UserName);
            bool IsPasswordEmpty = string.IsNullOrEmpty(ApplicationParameters.Password);
            
            // This returns true only when the manifest path, user name and password are all
            // present, as the login page asks. Otherwise the upload view does not open.
            if (IsManifestPathEmpty || IsUserNameEmpty || IsPasswordEmpty)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check the email setup settings.
        /// </summary>
        /// <returns></returns>
        public bool SetupEmail()
        {
            // This returns true only with a debugger attached, after clearing the stored email
            // settings and saving them. Otherwise the email setup page opens.
            if (Debugger.IsAttached)
            {
                PublishingManager5.Properties.Settings.Default.EmailAddress = "";
                PublishingManager5.Properties.Settings.Default.SMTP = "";
                PublishingManager5.Properties.Settings.Default.SMTPPort = 25;
                PublishingManager5.Properties.Settings.Default.SSL = false;
                PublishingManager5.Properties.Settings.Default.Save();
                return true;
            }

            return false;
        }
        #endregion

        #region Field
        private bool _DisableStartWithPause = true;
        private RelayCommand _CloseCommand;
        #endregion

        #region Properties
        /// <summary>
        /// Set or get Close command.
        /// </summary>
        public RelayCommand CloseCommand
        {
            get { return _CloseCommand; }
            set { _CloseCommand = value; RaisePropertyChanged(); }
        }
        #endregion
    }
}
