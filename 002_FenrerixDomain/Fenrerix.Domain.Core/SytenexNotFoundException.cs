namespace Fenrerix.Domain.Core;

/// <summary>
/// Thrown when something asked for does not exist.
/// </summary>
public class SytenexNotFoundException(string message) : Exception(message);
