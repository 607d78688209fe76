/*
 * Command contract: CanExecute decides whether the asynchronous Execute should run.
 */
namespace Fenrerix.Client.Commands;

public interface ICommand
{
    bool CanExecute();

    Task Execute();
}
