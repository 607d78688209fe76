/*
 * Query over conversations, with the ability to add a new one.
 */
using System.Linq;

namespace Fenrerix.Domain;

public interface IConversationRepository
{
    IQueryable<Conversation> All { get; }
    void Add(Conversation conversation);
}
