namespace Fenrerix.Client.Services;

/// <summary>
/// A set of status messages: one public method per message the server may send, named as the message.
/// </summary>
public interface IStatusMessageDefinitions<T>;
