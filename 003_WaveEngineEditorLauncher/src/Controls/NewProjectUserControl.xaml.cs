using System.Windows.Controls;

namespace WaveEngine.Editor.Launcher.Controls
{
    public partial class NewProjectUserControl : UserControl
    {
        public NewProjectUserControl()
        {
            this.InitializeComponent();
        }
    }
}
