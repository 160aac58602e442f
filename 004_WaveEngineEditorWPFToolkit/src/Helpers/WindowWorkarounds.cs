using System.Windows;
using System.Windows.Media;

namespace WaveEngine.Editor.WPF.Toolkit.Helpers
{
    /// <summary>
    /// Settings every window takes before its content is loaded.
    /// </summary>
    public static class WindowWorkarounds
    {
        /// <summary>
        /// Layout rounding and display text formatting keep the themes' one-pixel borders and small
        /// text sharp instead of blurred across pixels.
        /// </summary>
        public static void Apply(Window window)
        {
            window.UseLayoutRounding = true;
            TextOptions.SetTextFormattingMode(window, TextFormattingMode.Display);
        }
    }
}
