using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.Accounting;

/// <summary>
/// Maps an activity type for an external accounting system.
/// </summary>
public class AccountingActivity
{
    /// <summary>
    /// The name of the external accounting system.
    /// </summary>
    [StringLength(30)]
    public string? AccountingSystemName { get; set; }

    /// <summary>
    /// The activity type of the payment entry.
    /// </summary>
    public ActivityType ActivityType { get; set; }

    /// <summary>
    /// Mapped activity code for the external accounting system.
    /// </summary>
    public int ActivityCode { get; set; }
}
