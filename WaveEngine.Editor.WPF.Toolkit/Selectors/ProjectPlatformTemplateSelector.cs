namespace WaveEngine.Editor.WPF.Toolkit.Selectors
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Selector to choose a project template based in the platform.
    /// </summary>
    public class ProjectPlatformTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets or sets the Windows data template.
        /// </summary>
        public DataTemplate WindowsDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the Linux data template.
        /// </summary>
        public DataTemplate LinuxDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the Macos data template.
        /// </summary>
        public DataTemplate MacosDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the iOS data template.
        /// </summary>
        public DataTemplate IosDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the Android data template.
        /// </summary>
        public DataTemplate AndroidDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the UWP data template.
        /// </summary>
        public DataTemplate UwpDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the MixedReality data template.
        /// </summary>
        public DataTemplate MixedRealityDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the Desktop data template.
        /// </summary>
        public DataTemplate DesktopDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the Default data template.
        /// </summary>
        public DataTemplate DefaultDataTemplate { get; set; }

        /// <inheritdoc/>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate template = null;

            // Only string items are mapped. Anything else gets the base selector's result.
            if (item is string projectTypeFilter)
            {
                // The item has the form "Platform.SubPlatform", e.g. "UWP.MixedReality" gives
                // platform "UWP" and subPlatform "MixedReality". Split always returns at least one
                // element, so an empty string yields platform "" and lands in default.
                var values = projectTypeFilter.Split('.');

                string platform = values.Length >= 1 ? values[0] : null;
                // A single-part value such as "Android" leaves subPlatform null. Parts after the
                // second are ignored.
                string subPlatform = values.Length >= 2 ? values[1] : null;

                // Matching is case-sensitive, so "windows" falls through to the default template.
                switch (platform)
                {
                    case "Windows":
                    case "WinUI":
                        template = this.WindowsDataTemplate;
                        break;

                    case "Android":
                        template = this.AndroidDataTemplate;
                        break;

                    case "iOS":
                        template = this.IosDataTemplate;
                        break;

                    case "Linux":
                        template = this.LinuxDataTemplate;
                        break;

                    case "MacOS":
                        template = this.MacosDataTemplate;
                        break;

                    case "UWP":
                        // UWP is the only platform that looks at the sub-platform; any other
                        // sub-platform, or none, gets the UWP template.
                        template = subPlatform == "MixedReality" ? this.MixedRealityDataTemplate : this.UwpDataTemplate;
                        break;

                    // Undefined is shown with the Desktop template.
                    case "Undefined":
                    case "Desktop":
                        template = this.DesktopDataTemplate;
                        break;

                    default:
                        template = this.DefaultDataTemplate;
                        break;
                }

                // A matched platform whose template property is unset returns null here rather
                // than falling back to DefaultDataTemplate.
                return template;
            }

            return base.SelectTemplate(item, container);
        }
    }
}
