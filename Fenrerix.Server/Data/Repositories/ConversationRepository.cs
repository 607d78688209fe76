using Fenrerix.Domain;

namespace Fenrerix.Server.Data;

/// <summary>
/// The conversations of the case files with their messages. Additions are staged in the request's context and saved by the caller.
/// </summary>
public class ConversationRepository(FenrerixDbContext db) : IConversationRepository
{
    public IQueryable<Conversation> All => db.Conversations;

    public void Add(Conversation conversation) => db.Conversations.Add(conversation);
}
