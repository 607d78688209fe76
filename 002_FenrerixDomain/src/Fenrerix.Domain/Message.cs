/*
 * Message in a case file's conversation, recording its author, the case-file role they wrote
 * under, the text and a creation time set at construction.
 */
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public class Message
{
    public Guid CaseFileId { get; set; }
    public Guid ConversationId { get; set; }
    public Conversation Conversation { get; set; } = null!;
    
    public Guid MessageId { get; set; }
    public Guid UserId { get; set; }
    public User User { get; set; } = null!;
    public CaseFileRole CreatedByRole { get; set; }

    public string Text { get; set; } = null!;
    
    public DateTimeOffset Created { get; private set; } = DateTimeOffset.Now;
}
