/*
 * Creditor handle variant that identifies the creditor by a CPR value of at most ten characters.
 */
namespace Fenrerix.Domain;

public class CprCreditorHandle : CreditorHandle
{
    [StringLength(10)]
    public string? Cpr { get; set; } = null!;
}
