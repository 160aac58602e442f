using System;

namespace WaveEngine.Editor.WPF.Toolkit.Helpers.Theming
{
    /// <summary>
    /// A named resource dictionary: a theme's styles or one of its colour variants.
    /// </summary>
    public class Theme
    {
        public Theme(string name, Uri source)
        {
            this.Name = name;
            this.Source = source;
        }

        public string Name { get; }

        public Uri Source { get; }
    }
}
