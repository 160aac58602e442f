/*
 * Turns a bound value into a localization key, optionally through an inner converter, and returns
 * its translation with no format arguments.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace WaveEngine.Editor.WPF.Toolkit.Localization
{
    public class BoundKeyNoValuesConverter : IValueConverter
    {
        /// <summary>
        /// The converter value. If not set, the value is expected to be a string.
        /// </summary>
        public IValueConverter Converter { get; set; }

        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // When Converter is set, its output must itself be a string; any other result becomes
            // a null key.
            string key = this.Converter == null ? value as string : this.Converter.Convert(value, targetType, parameter, culture) as string;
            if (key == null)
            {
                // A null or non-string key yields null instead of a translation.
                return null;
            }
            return Localizer.Translate(key, Array.Empty<object>());
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding is one-way.
            throw new NotSupportedException();
        }
    }
}
