/*
 * Drop-down containers register and unregister command items, and each item reports whether it can
 * execute.
 */
namespace Fenrerix.Client.Shared;

public interface ISytenexCommandItem
{
    bool CanExecute { get; }
}

public interface ISytenexCommandDropDown
{
    void RegisterCommandItem(ISytenexCommandItem item);

    void UnregisterCommandItem(ISytenexCommandItem item);
}
