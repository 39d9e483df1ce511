/*
 * Keeps a PasswordBox and a text field named Password in step so the password can be shown or
 * hidden.
 */
using System.Windows;
using System.Windows.Controls;

namespace PublishingManager5.Views
{
    /// <summary>
    /// Interaction logic for EmailSetupView.xaml
    /// </summary>
    public partial class EmailSetupView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EmailSetupView"/> class.
        /// </summary>
        public EmailSetupView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies each password edit into the text field, and Loaded copies the text back into the
        /// box.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            Password.Text = PasswordBox.Password;
        }

        private void PasswordBox_Loaded(object sender, RoutedEventArgs e)
        {
            PasswordBox.Password = Password.Text;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Passes true as the Save command's parameter.
            Save.CommandParameter = true;
        }

        /// <summary>
        /// Clears both password fields, shows the password input instead of the change button, and
        /// shifts the test button.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ChangePasswordButtonContainer.Margin = new Thickness(0);
            PasswordBox.Password = "";
            Password.Text = "";
            ChangePassword.Visibility = Visibility.Collapsed;
            PasswordContainer.Visibility = Visibility.Visible;
            TestEmail.Margin = new Thickness(242,0,0,0);
        }

        /// <summary>
        /// When the box is shown again it is refilled from the text field, which may have been
        /// edited while the box was hidden.
        /// </summary>
        private void ShowPassword_Click(object sender, RoutedEventArgs e)
        {
            if (ShowPassword.IsChecked.GetValueOrDefault() == true)
            {
                PasswordBox.Visibility = Visibility.Collapsed;
            }
            else
            {
                PasswordBox.Visibility = Visibility.Visible;
                PasswordBox.Password = Password.Text;
            }
        }
    }
}
