/*
 * Stores a message thread within a case file and stamps its creation time when the object is
 * constructed. It also builds a query predicate that decides which conversations a case-file role
 * may read.
 */
using System.Linq.Expressions;
using LinqKit;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public class Conversation
{
    /// <summary>
    /// Id is unique within case file.
    /// </summary>
    public Guid CaseFileId { get; set; }
    public Guid ConversationId { get; set; }
    public CaseFile CaseFile { get; set; } = null!;
    
    public string? Subject { get; set; }
    public IList<Message> Messages { get; set; } = new List<Message>();
    
    public DateTimeOffset Created { get; private set; } = DateTimeOffset.Now;
    
    public CaseFileRole ParticipantCaseFileRoles { get; set; }

    /// <summary>
    /// A conversation matches when its participant flags contain every flag of caseFileRole. A role
    /// with Caseworker or SuperVisor matches every conversation, because that second branch never
    /// looks at the conversation.
    /// </summary>
    public static Expression<Func<Conversation, bool>> UserIsAuthorizedToRead(CaseFileRole caseFileRole)
    {
        Expression<Func<Conversation, bool>> ammendingExpression =
            conversation => conversation.ParticipantCaseFileRoles.HasFlag(caseFileRole);
        return ammendingExpression.Or(_ => caseFileRole.HasFlag(CaseFileRole.Caseworker) || caseFileRole.HasFlag(CaseFileRole.SuperVisor));
    }
}
