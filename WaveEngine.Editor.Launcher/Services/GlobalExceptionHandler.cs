using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Extensions.Logging;

namespace WaveEngine.Editor.Launcher.Services
{
    /// <summary>
    /// Logs the exceptions no code caught: on the UI dispatcher, on any other thread, and in tasks
    /// nobody awaited. It only logs; what happens next is what would have happened without it.
    /// </summary>
    public class GlobalExceptionHandler
    {
        private readonly ILogger logger;

        public GlobalExceptionHandler(Application application, ILogger logger)
        {
            this.logger = logger;
            application.DispatcherUnhandledException += this.OnDispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += this.OnUnhandledException;
            TaskScheduler.UnobservedTaskException += this.OnUnobservedTaskException;
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            this.logger.LogError(e.Exception, "Unhandled exception on the UI thread.");
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            this.logger.LogCritical(e.ExceptionObject as Exception, "Unhandled exception; the application is terminating: {IsTerminating}.", e.IsTerminating);
        }

        private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            this.logger.LogError(e.Exception, "Unobserved task exception.");
        }
    }
}
