using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LanleVan.ProjectInfo.Ui
{
    /// <summary>
    /// Shows the tab whose number equals the bound tab index. The converter parameter is the tab
    /// number as text; anything that is not an integer keeps the tab collapsed.
    /// </summary>
    public sealed class TabVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string parameter reads as null, which TryParse rejects, so the tab stays
            // collapsed rather than raising.
            if (value is int index && int.TryParse(parameter as string, NumberStyles.Integer,
                                                   CultureInfo.InvariantCulture, out int tab) && index == tab)
            {
                return System.Windows.Visibility.Visible;
            }

            return System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// One-way converter: a write back from the target leaves the source untouched.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => Binding.DoNothing;
    }

    /// <summary>
    /// Visible when a count (a hit total, …) is above zero.
    /// </summary>
    public sealed class CountToVisibility : IValueConverter
    {
        /// <summary>
        /// Anything that is not an int, including null, collapses, so an unset count hides the
        /// element.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is int n && n > 0 ? Visibility.Visible : Visibility.Collapsed;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => Binding.DoNothing;
    }
}
