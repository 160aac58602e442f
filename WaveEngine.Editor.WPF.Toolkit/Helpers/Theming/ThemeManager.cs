using System.Linq;
using System.Windows;

namespace WaveEngine.Editor.WPF.Toolkit.Helpers.Theming
{
    /// <summary>
    /// Merges a theme and its colour variant into the resources of an element or of the whole
    /// application, in place of the ones applied before.
    /// </summary>
    public static class ThemeManager
    {
        public static void ApplyTheme(FrameworkElement element, Theme theme, Theme variant)
        {
            ApplyTheme(element.Resources, theme, variant);
        }

        public static void ApplyTheme(Application application, Theme theme, Theme variant)
        {
            ApplyTheme(application.Resources, theme, variant);
        }

        private static void ApplyTheme(ResourceDictionary resources, Theme theme, Theme variant)
        {
            foreach (var applied in resources.MergedDictionaries.OfType<ThemeDictionary>().ToList())
            {
                resources.MergedDictionaries.Remove(applied);
            }

            // The colours come first, so the theme's styles can refer to them.
            resources.MergedDictionaries.Add(new ThemeDictionary { Source = variant.Source });
            resources.MergedDictionaries.Add(new ThemeDictionary { Source = theme.Source });
        }

        /// <summary>
        /// Marks the dictionaries this class merged, so the next theme replaces them.
        /// </summary>
        private sealed class ThemeDictionary : ResourceDictionary
        {
        }
    }
}
