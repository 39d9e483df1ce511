/*
 * Asks with a Yes/No message box whether to exit while the program runs, and returns the chosen
 * MessageBoxResult as an int.
 */
using System.Windows;

namespace PublishingManager5
{
    public class ViewService : IVeiwService
    {
        public int ShowDialog()
        {
            return (int)MessageBox.Show(
                "The program is still running now. Are you sure to exit this program?", // message
                "Warnning", // title bar
                MessageBoxButton.YesNo // buttons shown
            );
        }
    }
}
