using System.Windows;
using System.Windows.Media;
using System.Windows.Shell;

namespace WaveEngine.Editor.WPF.Toolkit.Helpers
{
    /// <summary>
    /// Settings every window takes before its content is loaded.
    /// </summary>
    public static class WindowWorkarounds
    {
        /// <summary>
        /// Layout rounding and display text formatting keep the themes' one-pixel borders and small
        /// text sharp instead of blurred across pixels. A window that draws its own frame
        /// (WindowChrome) is maximized past the screen edges by the width of the resize border, so
        /// that width is kept clear while it is maximized.
        /// </summary>
        public static void Apply(Window window)
        {
            window.UseLayoutRounding = true;
            TextOptions.SetTextFormattingMode(window, TextFormattingMode.Display);
            window.StateChanged += (s, e) =>
            {
                if (WindowChrome.GetWindowChrome(window) != null)
                {
                    window.BorderThickness = window.WindowState == WindowState.Maximized ? SystemParameters.WindowResizeBorderThickness : default;
                }
            };
        }
    }
}
