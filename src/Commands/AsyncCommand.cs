using System;
using System.Threading.Tasks;

namespace MivoVan.Commands
{
    /// <summary>
    /// A command whose work is a Task. Execute starts it (as the UI does); ExecuteAsync lets the
    /// caller await it.
    /// </summary>
    public class AsyncCommand : IAsyncCommand
    {
        readonly Func<object, Task> _execute;

        public AsyncCommand(Func<object, Task> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public async void Execute(object parameter) => await ExecuteAsync(parameter);

        public Task ExecuteAsync(object parameter) => _execute(parameter);
    }
}
