using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Events;
using System;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WaveEngine.Editor.Launcher.Models;
using WaveEngine.Editor.Launcher.Services;
using WaveEngine.Editor.Launcher.ViewModels;
using WaveEngine.Editor.Launcher.Views;
using WaveEngine.Editor.Utils;
using WaveEngine.Project;

namespace WaveEngine.Editor.Launcher
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, IAppService
    {
        public static new App Current => (App)Application.Current;

        public event EventHandler OnClose;

        public IServiceProvider ServiceProvider { get; private set; }

        /// <summary>
        /// async void override: WPF does not wait for it, so startup continues while the runtime
        /// check is still running.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Logging, services and ServiceProvider are only set up when the runtime check passes;
            // members that use ServiceProvider fail with a null reference if it did not.
            if (await InstallationHelper.VerifyHasDotNetRuntimeAsync("6.0.0"))
            {
                // Initialize serilog logging.
                var logPath = Path.Combine(Path.GetTempPath(), "WaveLauncherLogs", "logs.log");
                Log.Logger = new LoggerConfiguration()
                    .Enrich.FromLogContext()
                    .WriteTo.Console(restrictedToMinimumLevel:LogEventLevel.Information)
                    .WriteTo.File(logPath, restrictedToMinimumLevel: LogEventLevel.Debug)
                    .CreateLogger();

                // Set up services
                var serviceCollection = new ServiceCollection();

                serviceCollection.AddLogging(configure =>
                {
                    // dispose: true hands the static Serilog logger to the logging provider, which
                    // flushes and closes it when the service provider is disposed.
                    configure.AddSerilog(dispose: true);
                });

                serviceCollection
                    .AddWaveProject()
                    .AddLauncherServices();

                // Registers a named client called "launcher" that needs no configuration of its
                // own; callers get it by that name from IHttpClientFactory.
                serviceCollection.AddHttpClient("launcher", httpClient =>
                {
                });

                serviceCollection.AddHttpClient();

                // The window is created on first resolution, and its DataContext comes from the
                // container, so MainViewModel and its dependencies are built together with it.
                serviceCollection.AddSingleton<MainWindow>(x =>
                {
                    return new MainWindow
                    {
                        DataContext = x.GetRequiredService<MainViewModel>()
                    };
                });

                // Any service registered after this line is not visible to ServiceProvider.
                this.ServiceProvider = serviceCollection.BuildServiceProvider();

                // Update to default WaveFolder Folder
                string projectsPath = Path.Combine(GenericHelper.GetPackageDirectory(), "Launcher", "Projects");
                // CreateDirectory does nothing when the folder already exists, so running this on
                // every startup is harmless.
                Directory.CreateDirectory(projectsPath);
                var launcherConfig = ServiceProvider.GetRequiredService<LauncherConfiguration>();
                // The defaults are only set when no discovery folder was configured, so a folder
                // the user has chosen is kept.
                if (String.IsNullOrEmpty(launcherConfig.RecentProjectDiscoverDir))
                {
                    launcherConfig.RecentProjectDiscoverDir = projectsPath;
                    launcherConfig.SelectedProjectDialogFolder = projectsPath;
                }
                
            }
            else
            {
                // Manage error
                Current.Shutdown();
            }
        }

        public void Close()
        {
            // The cast gives null when the main window is missing or of another type, and Close
            // then throws.
            MainWindow mainWindows = App.Current.MainWindow as MainWindow;
            mainWindows.Close();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Subscribers run before base.OnExit, while the application is still shutting down.
            this.OnClose?.Invoke(this, EventArgs.Empty);
            base.OnExit(e);
        }

        public void ShowDialog(string title, string message)
        {
            this.Dispatcher.Invoke(() => MessageBox.Show(message, title));
        }

        public bool ShowDialogYesNo(string title, string message)
        {
            // Dispatcher.Invoke blocks until the user closes the box, so calling from a worker
            // thread is allowed; OK counts as yes.
            return this.Dispatcher.Invoke(() =>
            {
                var result = MessageBox.Show(message, title, MessageBoxButton.OKCancel);
                return result == MessageBoxResult.OK;
            });
        }

        public string SelectFolderDialog(Guid? dialogIdentifier = null)
        {
            Launcher.Controls.FolderBrowserDialog folderDialog = new Launcher.Controls.FolderBrowserDialog()
            {
                DialogIdentifier = dialogIdentifier
            };

            if (App.Current.MainWindow != null)
            {
                // Passing the main window handle as owner keeps the dialog in front of the
                // launcher.
                return folderDialog.ShowDialog(new WindowWrapper(App.Current.MainWindow.GetHandle())) == true ? Path.Combine(folderDialog.Directory, folderDialog.Folder) : null;
            }
            else
            {
                return folderDialog.ShowDialog() == true ? Path.Combine(folderDialog.Directory, folderDialog.Folder) : null;
            }
        }          

        public void SetFileInClipboard(string path)
        {
            // The clipboard copy is handed to an external helper; when that executable is missing,
            // nothing happens and no error is raised.
            var executablePath = Path.Combine(GenericHelper.GetWaveFolder(), "wave-cb.exe");

            if (File.Exists(executablePath))
            {
                using (var proc = new System.Diagnostics.Process())
                {
                    proc.StartInfo.UseShellExecute = false;
                    proc.StartInfo.FileName = executablePath;
                    // ArgumentList escapes each entry itself, so a path with spaces arrives as a
                    // single argument.
                    proc.StartInfo.ArgumentList.Add(path);
                    proc.StartInfo.RedirectStandardOutput = true;
                    proc.StartInfo.RedirectStandardError = true;
                    proc.StartInfo.CreateNoWindow = true;

                    proc.Start();
                    // Blocks the caller until the helper exits. Output and error are redirected
                    // but never read, so a helper that writes a lot of output could stall.
                    proc.WaitForExit();
                }
            }
        }

        /// <summary>
        /// Only the view model instance passed in is shown; the default null clears the current
        /// view and does not create a T.
        /// </summary>
        public Task NavigateToAsync<T>(T viewModel = null)
            where T : class, INavigationViewModel
        {
            MainWindow mainWindows = App.Current.MainWindow as MainWindow;
            if (mainWindows.DataContext is MainViewModel mainViewModel)
            {
                mainViewModel.CurrentViewModel = viewModel;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// onControlCreated is never called here; the message box has no customisable control.
        /// </summary>
        public void ShowDialog(string title, string message, Action<FrameworkElement> onControlCreated)
        {
            this.Dispatcher.Invoke(() =>
            {
                var result = MessageBox.Show(message, title);
            });
        }

        public bool ShowDialogYesNo(string title, string message, Action<FrameworkElement> onControlCreated)
        {
            return this.Dispatcher.Invoke(() =>
            {
                var result = MessageBox.Show(message, title, MessageBoxButton.OKCancel);
                return result == MessageBoxResult.OK;
            });
        }

        public bool ShowDialogOkCancel(string title, string message)
        {
            return this.Dispatcher.Invoke(() =>
            {
                var result = MessageBox.Show(message, title, MessageBoxButton.OKCancel);
                return result == MessageBoxResult.OK;
            });
        }

        public bool ShowDialogOkCancel(string title, string message, Action<FrameworkElement> onControlCreated)
        {
            return this.Dispatcher.Invoke(() =>
            {
                var result = MessageBox.Show(message, title, MessageBoxButton.OKCancel);
                return result == MessageBoxResult.OK;
            });
        }

        public string GetLastOrDefaultProjectDirectory(Guid? dialogIdentifier = null)
        {
            var launcherConfig = ServiceProvider.GetRequiredService<LauncherConfiguration>();
            // Both branches return the stored folder; when it is null, callers choose their own
            // fallback.
            if (launcherConfig.SelectedProjectDialogFolder == null)
            {
                return null;
            }
            else
            {
                return launcherConfig.SelectedProjectDialogFolder;
            }
        }

        public void ApplyTheme()
        {
            var configurationService = ServiceProvider.GetRequiredService<LauncherConfiguration>();
            var themeManager = ServiceProvider.GetRequiredService<ThemeService>();
            themeManager.ChangeThemeColorScheme(App.Current.MainWindow, configurationService.Theme);
        }

        public void ApplyTheme(object element)
        {
            var configurationService = ServiceProvider.GetRequiredService<LauncherConfiguration>();
            var themeManager = ServiceProvider.GetRequiredService<ThemeService>();
            themeManager.ChangeThemeColorScheme(element as UserControl, configurationService.Theme);
        }

        /// <summary>
        /// Runs on the UI thread and swallows every exception, returning default(T), so a failure
        /// cannot be told apart from a real default result.
        /// </summary>
        public T Invoke<T>(Func<T> action)
        {
            return this.Dispatcher.Invoke(() =>
            {
                try
                {
                    return action();
                }
                catch (Exception ex)
                {
                    return default;
                }
            });
        }

        /// <summary>
        /// As above, except that the fallback value is computed by defaultValueFunc, and only after
        /// a failure.
        /// </summary>
        public T Invoke<T>(Func<T> action, Func<T> defaultValueFunc)
        {
            return this.Dispatcher.Invoke(() =>
            {
                try
                {
                    return action();
                }
                catch (Exception ex)
                {
                    return defaultValueFunc();
                }
            });
        }
    }
}
