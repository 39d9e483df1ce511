/*
 * Maps a count to visibility in reverse: 0 shows the element, any other integer hides it, and a
 * value whose text is not an integer shows it.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace PublishingManager5.Views
{
    public class ReverseIntegerToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Int32 intValue;
            // Parses the value's text, so "3" and 3 both collapse; a null value throws on
            // ToString.
            if (Int32.TryParse(value.ToString(), out intValue))
            {
                if (intValue == 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            return Visibility.Visible;
        }

        /// <summary>
        /// Returns the bool true for Visible, not an integer.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is Visibility && (Visibility)value == Visibility.Visible;
        }
        #endregion
    }
}
