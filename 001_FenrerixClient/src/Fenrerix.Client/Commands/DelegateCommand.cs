/*
 * Forwards CanExecute and Execute to a swappable Handler. Without a handler, it reports not
 * executable and Execute does nothing.
 */
namespace Fenrerix.Client.Commands;

public class DelegateCommand : ICommand
{
    public ICommand? Handler { get; set; }

    public bool CanExecute()
    {
        return Handler != null && Handler.CanExecute();
    }

    public async Task Execute()
    {
        if (Handler == null)
        {
            return;
        }

        await Handler.Execute();
    }
}
