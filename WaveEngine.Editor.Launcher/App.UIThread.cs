using System;
using System.Windows;

namespace WaveEngine.Editor.Launcher
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// Marshals the message box onto the application's dispatcher thread and blocks the calling
        /// thread until the user closes it.
        /// </summary>
        public void ShowDialog(string title, string message, Action<FrameworkElement> onControlCreated)
        {
            this.Dispatcher.Invoke(() =>
            {
                MessageBox.Show(message, title);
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

        /// <summary>
        /// Returns true only when the user presses OK; pressing Cancel or closing the box yields
        /// false.
        /// </summary>
        public bool ShowDialogOkCancel(string title, string message, Action<FrameworkElement> onControlCreated)
        {
            return this.Dispatcher.Invoke(() =>
            {
                var result = MessageBox.Show(message, title, MessageBoxButton.OKCancel);
                return result == MessageBoxResult.OK;
            });
        }

        /// <summary>
        /// Runs the function synchronously on the dispatcher thread and swallows any exception it
        /// throws, returning default(T) instead (null for reference types, 0 for int), so callers
        /// cannot tell a failure from a genuine default result.
        /// </summary>
        public T Invoke<T>(Func<T> action)
        {
            return this.Dispatcher.Invoke(() =>
            {
                try
                {
                    return action();
                }
                catch (Exception)
                {
                    return default;
                }
            });
        }

        /// <summary>
        /// The fallback is computed by defaultValueFunc, also on the dispatcher thread; an
        /// exception thrown by the fallback itself is not caught here and reaches the caller.
        /// </summary>
        public T Invoke<T>(Func<T> action, Func<T> defaultValueFunc)
        {
            return this.Dispatcher.Invoke(() =>
            {
                try
                {
                    return action();
                }
                catch (Exception)
                {
                    return defaultValueFunc();
                }
            });
        }
    }
}
