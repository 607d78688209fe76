using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

/// <summary>
/// A creditor is identified by CPR or CVR, or by "0" when it is foreign.
/// </summary>
public class Creditor
{
    public int CreditorNumber { get; set; }
    
    /// <summary>
    /// Denne skal anvendes frem for <see cref="Cvr"/> i forbindelse med håndtering af udenlandske kreditorer.
    /// </summary>
    [StringLength(10)]
    public string? Cpr { get; set; }
    [StringLength(8)]
    public string? Cvr { get; set; }
    [StringLength(50)]
    [Required]
    public string Name { get; set; } = null!;

    public PostalAddress? Address { get; set; }
    public bool IsForeign { get; set; }

    /// <summary>
    /// Foreign creditors always yield "0". Otherwise Cpr is preferred over Cvr. Reading this throws
    /// when both are null.
    /// </summary>
    public string CreditorId =>
        !IsForeign ? Cpr ?? Cvr ?? throw new NullReferenceException("Either Cvr or Cpr must be non-null") : "0";
}
