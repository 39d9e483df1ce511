/*
 * Tests the workspace's navigation: which page logging in opens, how going back returns to the
 * page that opened the current one, and how the setup page keeps or saves settings. Each test
 * registers a fresh MainViewModel with SiteService, so its static navigation calls act on that
 * instance.
 */
using PublishingManager5.Properties;
using PublishingManager5.Tool;
using Xunit;

namespace PublishingManager5.Tests
{
    public class NavigationTests
    {
        private readonly MainViewModel _Workspace = new MainViewModel();

        public NavigationTests()
        {
            // xUnit builds a new instance for each test, so the shared static parameters are
            // cleared and the two settings are saved with known values, which the last test relies
            // on when it reloads.
            ApplicationParameters.ManifestPath = null;
            ApplicationParameters.UserName = null;
            ApplicationParameters.Password = null;
            Settings.Default.StartPaused = true;
            Settings.Default.BackupUpload = false;
            Settings.Default.Save();
            // SiteService.ChangeView and BackView act on the registered workspace, so it must be
            // registered before any test navigates.
            SiteService.RegisterWorkspace(_Workspace);
        }

        [Fact]
        public void LoginAsksForWhatIsMissingThenOpensTheUploadPage()
        {
            LoginViewModel login = new LoginViewModel();
            _Workspace.Content = login;

            login.LoginCommand.Execute(null);
            Assert.Equal("Please enter username and passowrd", login.ErrorMessage);
            login.UserName = "editor";
            ApplicationParameters.Password = "secret";
            login.LoginCommand.Execute(null);
            Assert.Equal("Please select a manifest file", login.ErrorMessage);
            login.ManifestPath = "/publish/System.Manifest.txt";
            login.LoginCommand.Execute(null);

            Assert.Equal("", login.ErrorMessage);
            // A successful login clears the error, shows the login's own UploadViewModel and
            // copies the entered name into the static parameters.
            Assert.Same(login.UploadViewModel, _Workspace.Content);
            Assert.Equal("editor", ApplicationParameters.UserName);
        }

        [Fact]
        public void OnlyAllThreeStartParametersOpenTheUploadPage()
        {
            ApplicationParameters.UserName = "editor";
            ApplicationParameters.Password = "secret";
            Assert.False(_Workspace.HasManifestParameter());
            Assert.IsType<EmailSetupViewModel>(_Workspace.Content);
            ApplicationParameters.ManifestPath = "/publish/System.Manifest.txt";
            Assert.True(_Workspace.HasManifestParameter());
        }

        [Fact]
        public void GoingBackShowsThePageThatOpenedTheCurrentOne()
        {
            LoginViewModel login = new LoginViewModel();
            _Workspace.Content = login;
            HelpViewModel help = new HelpViewModel();
            SiteService.ChangeView(help);

            help.BackCommand.Execute(null);

            Assert.Same(login, _Workspace.Content);
        }

        [Fact]
        public void PagesOpenedFromTheUploadPageGoBackToIt()
        {
            UploadViewModel upload = new UploadViewModel();
            _Workspace.Content = upload;

            upload.HelpCommand.Execute(null);
            HelpViewModel help = Assert.IsType<HelpViewModel>(_Workspace.Content);
            // The help page sits on top of one saved view, the upload page, and going back pops it
            // and leaves the stack empty.
            Assert.Single(_Workspace.ViewStack);
            help.BackCommand.Execute(null);
            Assert.Same(upload, _Workspace.Content);
            Assert.Empty(_Workspace.ViewStack);

            upload.SetupCommand.Execute(null);
            SetupViewModel setup = Assert.IsType<SetupViewModel>(_Workspace.Content);
            // StartPaused was saved as true in the constructor, and the page shows that as StartAs
            // 1.
            Assert.Equal(1, setup.StartAs);
            setup.StartAs = 0;
            setup.CancelCommand.Execute(null);
            // Cancel drops the change of StartAs to 0, so the setting stays true and the upload
            // page returns.
            Assert.True(Settings.Default.StartPaused);
            Assert.Same(upload, _Workspace.Content);

            upload.SetupCommand.Execute(null);
            setup = (SetupViewModel)_Workspace.Content;
            setup.BackupOption = 1;
            setup.SaveCommand.Execute(null);
            // Reload reads the stored settings, so this checks that Save wrote BackupUpload to
            // storage.
            Settings.Default.Reload();
            Assert.True(Settings.Default.BackupUpload);
            Assert.Same(upload, _Workspace.Content);
            // Both pages went back by popping, so nothing is left and BackView reports false.
            Assert.False(SiteService.BackView());
        }
    }
}
