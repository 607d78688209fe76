/*
 * Asynchronous cookie reading by key, with an optional def string argument.
 */
namespace Fenrerix.Client.Infrastructure;

public interface ICookie
{
    Task<string> GetValue(string key, string def = "");
}
