/*
 * Extends ICommand with an execution that returns an awaitable Task.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace MivoVan.Commands
{
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync(object parameter);
    }
}
