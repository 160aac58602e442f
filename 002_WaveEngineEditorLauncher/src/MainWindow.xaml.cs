using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using WaveEngine.Project;

namespace WaveEngine.Editor.Launcher
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
    }
}
