using System;

namespace Fenrerix.Domain;

/// <summary>
/// Represents an attachment that has been added, but the containing form has yet to been sent.
/// </summary>
public class TemporaryAttachment : AttachmentBase
{
    public TemporaryAttachment()
    {
    }

    /// <summary>
    /// The only addition to AttachmentBase is a link to a user.
    /// </summary>
    public Guid UserId { get; set; }
}
