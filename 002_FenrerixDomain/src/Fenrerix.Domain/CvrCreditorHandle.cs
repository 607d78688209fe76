/*
 * Creditor handle variant that identifies the creditor by a CVR value of at most eight characters.
 */
namespace Fenrerix.Domain;

public class CvrCreditorHandle : CreditorHandle
{
    [StringLength(8)]
    public string? Cvr { get; set; } = null!;
}
