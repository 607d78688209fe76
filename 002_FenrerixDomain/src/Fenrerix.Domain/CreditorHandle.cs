namespace Fenrerix.Domain;

/// <summary>
/// Shared state for CPR- and CVR-keyed creditor handles.
/// </summary>
public abstract class CreditorHandle
{
    public int CreditorNumber { get; set; }
    public bool Blocked { get; set; }
    /// <summary>
    /// Used to determine transaction period.
    /// </summary>
    public DateTimeOffset LastTransactionDate { get; set; }
}
