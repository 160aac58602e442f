/*
 * Hosts the launcher's WPF application. The constructor sets up configuration, Serilog-backed
 * logging and a global exception handler. Startup then registers localization, builds a
 * DryIoc-backed service provider and picks a mode from the arguments. One argument starts that
 * project, and two or more run the CLI service; both then close the app, and otherwise the main
 * window opens. The instance is also registered as IAppService, which gives view models dialogs,
 * clipboard, navigation and theming, with dialogs marshalled to the UI thread.
 */
namespace WaveEngine.Editor.Launcher
{
    using System;
    using System.Configuration;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Windows;
    using System.Windows.Markup;
    using DryIoc.Microsoft.DependencyInjection;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Logging;
    using Serilog;
    using WaveEngine.Editor.Launcher.Commands;
    using WaveEngine.Editor.Launcher.Services;
    using WaveEngine.Editor.Launcher.ViewModels;
    using WaveEngine.Editor.WPF.Toolkit.Controls.MessageBox;
    using WaveEngine.Editor.WPF.Toolkit.Helpers;
    using WaveEngine.Editor.WPF.Toolkit.Helpers.Theming;
    using WaveEngine.Editor.WPF.Toolkit.Localization;
    using WaveEngine.Project;
    using WaveEngine.Project.Cli;
    using static Microsoft.Extensions.DependencyInjection.ServiceCollectionServiceExtensions;
    using static Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions;

    public partial class App : Application, IAppService
    {
        /// <summary>
        /// Set only by Close. OnStartup checks it after the argument modes to skip opening the main
        /// window and starting the updater.
        /// </summary>
        private bool isClosing;
        private LauncherConfiguration configuration;
        private ILoggerFactory loggerFactory;
        private ILogger<App> logger;
        private GlobalExceptionHandler globalHandler;

        public App()
        {
            // Built before any service provider exists, because the logger factory needs the
            // configuration folder and the exception handler needs a logger. OnStartup later
            // registers these same instances as singletons.
            this.configuration = new LauncherConfiguration();
            this.loggerFactory = this.CreateLoggerFactory(this.configuration);
            this.logger = this.loggerFactory.CreateLogger<App>();
            this.globalHandler = new GlobalExceptionHandler(this, this.logger);
        }

        public event EventHandler OnClose;

        public new static App Current => (App)Application.Current;

        public IServiceProvider ServiceProvider { get; private set; }

        protected override async void OnStartup(StartupEventArgs e)
        {
            Localizer.Register(WaveEngine.Editor.Launcher.Properties.Resources.ResourceManager);
            Localizer.Register(WaveEngine.Editor.WPF.Toolkit.Properties.Resources.ResourceManager);

            var appModelId = WinServices.GetModelAppId();

            // Makes every FrameworkElement default to the current culture, so bindings format
            // numbers and dates by the user's locale instead of WPF's en-US default.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                 typeof(FrameworkElement),
                 new FrameworkPropertyMetadata(
                     XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

            var services = new ServiceCollection();

            services.AddSingleton<LauncherConfiguration>(this.configuration);
            services.AddSingleton<ILoggerFactory>(this.loggerFactory);
            services.AddLogging();

            services.AddSingleton<IAppService>(this);
            services.AddSingleton<Application>(this);
            services.AddSingleton<ProjectsService>();
            // A factory lets the app model id read above and the running launcher's executable
            // path be set on the service when it is first resolved.
            services.AddSingleton<ProjectStartService>(x => new ProjectStartService(x.GetRequiredService<ProjectsService>()) { AppModelId = appModelId, LauncherPath = Process.GetCurrentProcess().MainModule.FileName });
            services.AddSingleton<RecentProjectsService>();
            services.AddSingleton<ConverterService>();
            services.AddSingleton<TemplatesService>();
            services.AddSingleton<CliService>();
            services.AddSingleton<UpdaterService>();

            services.AddSingleton<WaveSourcesService, DefaultWaveSourcesService>();
            services.AddSingleton<WaveVersionService>();

            services.AddSingleton<MainViewModel>();

            services.AddSingleton(ConfigurationManager.AppSettings);

            // Transient, so NavigateToAsync without an explicit view model creates a fresh page
            // each time, while MainViewModel stays one shared instance.
            services.AddTransient<ProjectsViewModel>();
            services.AddTransient<CreateProjectViewModel>();

            services.AddTransient<StartProjectCommand>();
            services.AddTransient<OpenProjectCommand>();
            services.AddTransient<InstallVersionCommand>();
            services.AddTransient<TogglePinProjectCommand>();
            services.AddTransient<SettingsViewModel>();

            var container = new DryIoc.Container();
            this.ServiceProvider = DryIocAdapter.WithDependencyInjectionAdapter(container, services, null).BuildServiceProvider();

            // Open project file if are pass a file to de exe
            if (e.Args?.Length == 1)
            {
                // From here only an explicit Shutdown ends the app, so it keeps running through
                // the awaited project start until Close below.
                this.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                await this.ServiceProvider.GetRequiredService<StartProjectCommand>().ExecuteAsync(e.Args[0]);
                this.Close();
            }

            if (e.Args?.Length > 1)
            {
                // Two or more arguments form a CLI call. Close afterwards sets isClosing, so the
                // window block below is skipped.
                ProgramArguments args = new ProgramArguments(e.Args);
                await this.ServiceProvider.GetRequiredService<CliService>().ExecuteAsync(args);
                this.Close();
            }

            if (!this.isClosing)
            {
                this.StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);
                base.OnStartup(e);
            }

            // Updater only in UI Mode
            if (e.Args?.Length == 0)
            {
                // A null Args gives a null length, which does not equal zero, so the updater
                // starts only for an empty argument list and only while the app is not closing.
                if (!this.isClosing)
                {
                    this.ServiceProvider.GetRequiredService<UpdaterService>().Initialize();
                }
            }
        }

        public void Close()
        {
            // Set before Shutdown so that an OnStartup resuming after an await sees it and does
            // not open the main window.
            this.isClosing = true;
            this.Shutdown();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            this.OnClose?.Invoke(this, EventArgs.Empty);
            base.OnExit(e);
        }

        public void ShowDialog(string title, string message)
        {
            this.RunOnMainWindowDispatcher(() => CustomMessageBox.Show(this.MainWindow, message, title, MessageBoxButton.OK, x => this.ApplyTheme(x)));
        }

        public bool ShowDialogYesNo(string title, string message)
        {
            // Only Yes returns true; closing the box any other way counts as No.
            return this.RunOnMainWindowDispatcher(() => CustomMessageBox.Show(this.MainWindow, message, title, MessageBoxButton.YesNo, x => this.ApplyTheme(x)) == MessageBoxResult.Yes);
        }

        public bool ShowDialogOkCancel(string title, string message)
        {
            return this.RunOnMainWindowDispatcher<bool>(() => CustomMessageBox.Show(this.MainWindow, message, title, MessageBoxButton.OKCancel, MessageBoxImage.Information, x => this.ApplyTheme(x)) == MessageBoxResult.OK);
        }

        /// <summary>
        /// Runs the function on the application dispatcher and, when a main window exists, again
        /// through that window's dispatcher, returning its result synchronously. A background
        /// caller therefore blocks until the dialog closes. Without a main window, dialogs get a
        /// null owner.
        /// </summary>
        private T RunOnMainWindowDispatcher<T>(Func<T> action)
        {
            return this.Dispatcher.Invoke<T>(() =>
            {
                var current = this.MainWindow;
                if (current == null)
                {
                    return action();
                }
                else
                {
                    return current.Dispatcher.Invoke<T>(() =>
                    {
                        return action();
                    });
                }
            });
        }

        public string SelectFolderDialog(Guid? dialogIdentifier = null)
        {
            using (var dialog = new Helpers.OpenFolderDialog(dialogIdentifier))
            {
                // Only a true result returns the folder; false or null falls through to return
                // null after the dialog is disposed.
                var result = dialog.ShowDialog(this.MainWindow);

                if (result == true)
                {
                    return dialog.Folder;
                }
            }

            return null;
        }

        public void SetFileInClipboard(string path)
        {
            Clipboard.SetText(path);
        }

        public System.Threading.Tasks.Task NavigateToAsync<T>(T viewModel = null)
            where T : class, INavigationViewModel
        {
            // The current page is set before it initializes, and the returned task completes when
            // the new page's InitializeAsync does. Without an argument, T is resolved from the
            // provider.
            var mainViewModel = this.ServiceProvider.GetService<MainViewModel>();
            if (viewModel == null)
            {
                mainViewModel.CurrentViewModel = this.ServiceProvider.GetService<T>();
            }
            else
            {
                mainViewModel.CurrentViewModel = viewModel;
            }

            return mainViewModel.CurrentViewModel.InitializeAsync();
        }

        public string GetLastOrDefaultProjectDirectory(Guid? dialogIdentifier = null)
        {
            // The dialog is created only to read its starting folder and is disposed without being
            // shown.
            using (var dialog = new Helpers.OpenFolderDialog(dialogIdentifier))
            {
                return dialog.InitialFolder;
            }
        }

        public void ApplyTheme() => this.ApplyTheme(null);

        public void ApplyTheme(object element)
        {
            string Light = "pack://application:,,,/WaveEngine.Editor.WPF.Toolkit;component/Themes/Modern/Colors/Light.xaml";
            string Dark = "pack://application:,,,/WaveEngine.Editor.WPF.Toolkit;component/Themes/Modern/Colors/Dark.xaml";
            string Modern = "pack://application:,,,/WaveEngine.Editor.WPF.Toolkit;component/Themes/Modern/Theme.xaml";

            var baseUri = new Uri(Modern, UriKind.Absolute);
            var theme = new Theme("Modern", baseUri);

            Theme variant = null;
            // The configured name is compared case-insensitively. "light" picks the Light colors
            // and every other value, including "dark", picks Dark, layered over the Modern base
            // theme.
            switch (this.ServiceProvider.GetRequiredService<LauncherConfiguration>().Settings.LauncherTheme.ToLowerInvariant())
            {
                case "light":
                    variant = new Theme("Modern", new Uri(Light, UriKind.Absolute));
                    break;

                case "dark":
                default:
                    variant = new Theme("Modern", new Uri(Dark, UriKind.Absolute));
                    break;
            }

            // A FrameworkElement, such as a message box passed from the dialog helpers, is themed
            // alone. Anything else, including null from the parameterless overload, themes the
            // whole application.
            if (element is FrameworkElement frameworkElement)
            {
                ThemeManager.ApplyTheme(frameworkElement, theme, variant);
            }
            else
            {
                ThemeManager.ApplyTheme(this, theme, variant);
            }
        }

        private ILoggerFactory CreateLoggerFactory(LauncherConfiguration configuration)
        {
            // Monthly rolling adds the period to the name after "log-", so one file per month
            // lands in the configuration folder's logs directory. Each file is capped at
            // 1024*1024*1024 bytes (1 GiB), and the 31 newest files are kept.
            var logFile = Path.Combine(configuration.FolderPath, "logs", "log-.log");
            string outputTemplate = "{Timestamp:yyyy-MM-dd HH:mm:ss} [{Level}] [{SourceContext:l}] {Message}{NewLine}{Exception}";
            var baseLogger = new LoggerConfiguration()
                .MinimumLevel.Verbose()
                .Enrich.FromLogContext()
                .WriteTo.Debug(outputTemplate: outputTemplate)
                .WriteTo.File(logFile, outputTemplate: outputTemplate, rollingInterval: RollingInterval.Month, fileSizeLimitBytes: 1024 * 1024 * 1024, retainedFileCountLimit: 31)
                .CreateLogger();

            // Loggers from this factory, including the ILogger<App> made in the constructor,
            // forward to the Serilog logger, which writes at Verbose level to debug output and to
            // the file.
            return new Microsoft.Extensions.Logging.LoggerFactory().AddSerilog(baseLogger);
        }
    }
}
