/*
 * Holds a status message together with its remedies and optional links to a case card, case-file
 * roles and a deadline.
 */
using Fenrerix.Domain.Core;

namespace Fenrerix.Client.Services;

public class ClientStatusMessage(string message, params IRemedy[] remedies)
{
    public string? Message { get; } = message;

    public CaseCardType? CaseCardType { get; set; }
    public Domain.Core.CaseFileRole? ReadCaseFileRole { get; set; }
    public Domain.Core.CaseFileRole? ResponsibleCaseFileRole { get; set; }
    public Guid? CaseCardId { get; set; }
    /// <summary>
    /// The params array is copied into a new list, so later changes to the caller's array do not
    /// show here.
    /// </summary>
    public List<IRemedy> Remedies { get; } = remedies.ToList();
    public DateTimeOffset? Deadline { get; set; }

    public bool DeadlineExceeded()
    {
        // A missing deadline never counts as exceeded, and because the comparison is strict, a
        // deadline equal to the current time is not yet exceeded.
        return Deadline != null && Deadline < DateTimeOffset.Now;
    }
}
