using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using WaveEngine.Editor.Launcher.Services;
using WaveEngine.Editor.Launcher.ViewModels;
using WaveEngine.Editor.WPF.Toolkit.Helpers;

namespace WaveEngine.Editor.Launcher
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Resolved once in the constructor and used to apply the theme.
        /// </summary>
        private IAppService app;

        public MainWindow()
        {
            // Apply the standard window workarounds.
            WindowWorkarounds.Apply(this);

            // The workarounds run before the XAML is loaded into this window.
            this.InitializeComponent();

            // Resolve the root app service
            this.app = App.Current.ServiceProvider.GetService<IAppService>();

            // Define the DataContext to all the view hierarchy.
            this.DataContext = App.Current.ServiceProvider.GetService<MainViewModel>();

            // First time apply the theme
            this.app.ApplyTheme();
        }

        private void CanExecuteWindowAction(object sender, CanExecuteRoutedEventArgs e)
        {
            // Window commands are always enabled; the XAML binds Close, Minimize and Maximize to
            // this check.
            e.CanExecute = true;
        }

        private void ExecutedMinimizeWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        private void ExecutedMaximizeWindow(object sender, ExecutedRoutedEventArgs e)
        {
            this.ToggleWindowState();
        }

        private void ExecutedCloseWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void TitleBarPanelMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A single press starts a drag; DragMove only works while the left button is down, so
            // it runs here on the first click. A second click of the same press maximizes or
            // restores, but not when the window cannot be resized.
            if (e.ClickCount == 1)
            {
                this.DragMove();
            }
            else if (e.ClickCount == 2 && this.ResizeMode != ResizeMode.NoResize)
            {
                ToggleWindowState();
            }
        }

        private void ToggleWindowState()
        {
            // Only Normal and Maximized switch; a Minimized window is left as it is.
            switch (WindowState)
            {
                case WindowState.Normal: SystemCommands.MaximizeWindow(this); break;
                case WindowState.Maximized: SystemCommands.RestoreWindow(this); break;
            }
        }
    }
}
