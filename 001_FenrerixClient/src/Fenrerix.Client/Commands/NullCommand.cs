/*
 * A command that is never executable and whose Execute completes at once.
 */
namespace Fenrerix.Client.Commands;

public class NullCommand : ICommand
{
    public bool CanExecute()
    {
        return false;
    }

    public Task Execute()
    {
        return Task.CompletedTask;
    }
}
