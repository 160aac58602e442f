/*
 * Code-behind for the recent projects view; it only loads its XAML content.
 */
using System.Windows.Controls;

namespace WaveEngine.Editor.Launcher.Controls
{
    public partial class RecentProjectsUserControl : UserControl
    {
        public RecentProjectsUserControl()
        {
            this.InitializeComponent();
        }
    }
}
