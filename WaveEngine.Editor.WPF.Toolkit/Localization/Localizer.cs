using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace WaveEngine.Editor.WPF.Toolkit.Localization
{
    /// <summary>
    /// Looks keys up in the registered resource managers, in the order they were registered.
    /// </summary>
    public static class Localizer
    {
        private static readonly List<ResourceManager> Managers = new List<ResourceManager>();

        public static void Register(ResourceManager resourceManager)
        {
            if (!Managers.Contains(resourceManager))
            {
                Managers.Add(resourceManager);
            }
        }

        /// <summary>
        /// The first registered text for the key, formatted with the arguments when there are any;
        /// the key itself when no manager has it.
        /// </summary>
        public static string Translate(string key, params object[] args)
        {
            foreach (var manager in Managers)
            {
                string text = manager.GetString(key, CultureInfo.CurrentUICulture);
                if (text != null)
                {
                    return args?.Length > 0 ? string.Format(CultureInfo.CurrentCulture, text, args) : text;
                }
            }

            return key;
        }
    }
}
