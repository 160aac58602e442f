/*
 * Maps a bool to one of two configurable Visibility values for WPF bindings, and maps those values
 * back.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WaveEngine.Editor.Launcher.Converters
{
    public sealed class BoolToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Left unset, this is Visible, the enum's zero value, so true shows the element.
        /// </summary>
        public Visibility TrueValue { get; set; }

        public Visibility FalseValue { get; set; } = Visibility.Collapsed;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-bool input, including null, gives null rather than a Visibility.
            if (!(value is bool))
                return null;

            return (bool)value ? this.TrueValue : this.FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // If both properties hold the same value, this check wins and gives true; any other
            // value gives null.
            if (object.Equals(value, this.TrueValue))
                return true;

            if (object.Equals(value, this.FalseValue))
                return false;

            return null;
        }
    }
}
