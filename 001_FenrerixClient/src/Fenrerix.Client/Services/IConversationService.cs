/*
 * Case file conversations: create one and get back its Guid, list those on a case file, fetch one
 * by both ids, and post a message to it.
 */
using Fenrerix.Models;
using Fenrerix.Shared;
using System.Net.Http.Json;

namespace Fenrerix.Client.Services;

public interface IConversationService
{
    Task<Guid> CreateConversation(CreateConversationModel createConversationModel);
    Task<IList<ConversationInfo>> GetConversations(Guid caseFileId);
    Task<ConversationModel> GetConversation(Guid caseFileId, Guid conversationId);
    Task PostMessage(Guid caseFileId, Guid conversationId, MessageModel messageModel);
}
