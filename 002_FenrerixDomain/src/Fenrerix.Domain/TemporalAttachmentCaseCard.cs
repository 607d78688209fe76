using System;

namespace Fenrerix.Domain;

/// <summary>
/// Represents a temporal attachment case card for an attachment that has been added and then removed.
/// </summary>
public class TemporalAttachmentCaseCard : TemporalCaseCard
{
    public TemporalAttachmentCaseCard()
    {
    }

    /// <summary>
    /// Adds the id of the removed attachment to the temporal snapshot.
    /// </summary>
    public Guid AttachmentId { get; set; }
}
