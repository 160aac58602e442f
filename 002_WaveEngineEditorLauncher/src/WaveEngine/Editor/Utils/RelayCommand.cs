using System;
using System.Windows.Input;

namespace WaveEngine.Editor.Utils
{
    public partial class RelayCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;


        /// <summary>
        /// Always reports executable, so CanExecuteChanged never disables a bound control on its
        /// own.
        /// </summary>
        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter)
        {
            this.execute?.Invoke(parameter);
        }

        public void OnCanExecuteChanged()
        {
            this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public partial class RelayCommandAsync<T> : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        /// <summary>
        /// async void: an exception thrown by the awaited delegate is not returned to the caller
        /// and surfaces on the UI synchronization context.
        /// </summary>
        public async void Execute(object parameter)
        {
            // The parameter is cast without a check; a null or wrong-typed parameter throws here,
            // and a null execute delegate throws as well.
            await this.execute((T)parameter);
        }

        public void OnCanExecuteChanged()
        {
            this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
    public partial class RelayCommand<T> : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter)
        {
            // The cast throws InvalidCastException when a binding passes an argument that is not a
            // T.
            this.execute?.Invoke((T)parameter);
        }

        public void OnCanExecuteChanged()
        {
            this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
