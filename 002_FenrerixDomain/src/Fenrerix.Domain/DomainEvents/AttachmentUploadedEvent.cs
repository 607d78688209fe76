/*
 * Domain event that hands the Attachment that was uploaded to its handlers.
 */
using Fenrerix.Domain;

namespace Fenrerix.Domain.DomainEvents;

public class AttachmentUploadedEvent : IDomainEvent
{
    public Attachment Attachment { get; }

    public AttachmentUploadedEvent(Attachment attachment)
    {
        Attachment = attachment;
    }
}
