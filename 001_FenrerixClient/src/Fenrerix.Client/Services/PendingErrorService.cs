/*
 * Holds one optional error message that any holder of this instance can set and read.
 */
namespace Fenrerix.Client.Services;
public class PendingErrorService
{
    public string? PendingError { get; set; }
}
