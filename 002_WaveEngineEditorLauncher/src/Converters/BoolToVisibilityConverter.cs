using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WaveEngine.Editor.Launcher.Converters
{
    /// <summary>
    /// Maps true to TrueValue and everything else, null included, to FalseValue.
    /// </summary>
    public sealed class BoolToVisibilityConverter : IValueConverter
    {
        public Visibility TrueValue { get; set; } = Visibility.Visible;

        public Visibility FalseValue { get; set; } = Visibility.Collapsed;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool boolValue && boolValue ? this.TrueValue : this.FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only an exact TrueValue converts back to true.
            return value is Visibility visibility && visibility == this.TrueValue;
        }
    }
}
