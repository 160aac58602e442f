/*
 * Adapts delegates to WPF's ICommand in three forms: no parameter, a typed parameter, and an async
 * typed parameter. Each keeps a required execute delegate and an optional predicate, and with no
 * predicate the command is always executable. CanExecuteChanged fires only when
 * OnCanExecuteChanged is called, so owners must call it when the predicate's inputs change.
 */
using System;
using System.Windows.Input;

namespace WaveEngine.Editor.Utils
{
    public class RelayCommand : ICommand
    {
        private readonly Action executedMethod;
        private readonly Func<bool> canExecuteMethod;

        public event EventHandler CanExecuteChanged;

        public RelayCommand(Action execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            // A null execute delegate is rejected at construction, so Execute needs no null check.
            this.executedMethod = execute ?? throw new ArgumentNullException("execute");
            this.canExecuteMethod = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // The parameter supplied by the binding is ignored in this form.
            return this.canExecuteMethod == null || this.canExecuteMethod();
        }

        public void Execute(object parameter)
        {
            this.executedMethod();
        }

        public void OnCanExecuteChanged()
        {
            this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class RelayCommandAsync<T> : ICommand
    {
        private readonly Func<T, System.Threading.Tasks.Task> execute;
        private readonly Func<T, bool> canExecute;

        public event EventHandler CanExecuteChanged;

        public RelayCommandAsync(Func<T, System.Threading.Tasks.Task> execute)
            : this(execute, null)
        {
        }

        public RelayCommandAsync(Func<T, System.Threading.Tasks.Task> execute, Func<T, bool> canExecute)
        {
            this.execute = execute ?? throw new ArgumentNullException("execute");
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // The parameter is cast to T, so a CommandParameter of another type throws
            // InvalidCastException.
            return this.canExecute == null || this.canExecute((T)parameter);
        }

        /// <summary>
        /// ICommand.Execute cannot return the task, so the caller does not wait for it. An
        /// exception from the delegate surfaces on the captured synchronization context rather than
        /// at the caller.
        /// </summary>
        public async void Execute(object parameter)
        {
            await this.execute((T)parameter);
        }

        public void OnCanExecuteChanged()
        {
            this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> executedMethod;
        private readonly Func<T, bool> canExecuteMethod;

        public event EventHandler CanExecuteChanged;

        public RelayCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            this.executedMethod = execute ?? throw new ArgumentNullException("execute");
            this.canExecuteMethod = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return this.canExecuteMethod == null || this.canExecuteMethod((T)parameter);
        }

        public void Execute(object parameter)
        {
            this.executedMethod((T)parameter);
        }

        public void OnCanExecuteChanged()
        {
            this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
