/*
 * Code-behind for the settings view; it only loads its XAML content.
 */
using System.Windows.Controls;

namespace WaveEngine.Editor.Launcher.Controls
{
    public partial class SettingsUserControl : UserControl
    {
        public SettingsUserControl()
        {
            this.InitializeComponent();
        }
    }
}
