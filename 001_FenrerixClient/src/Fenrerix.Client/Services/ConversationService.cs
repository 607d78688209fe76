/*
 * Wraps the conversation endpoints for one case file. Each method builds a URI from the case file
 * id, plus the conversation id where needed, and sends or reads JSON through the injected
 * HttpClient. The list and single-conversation reads use the same paths as the create and
 * post-message writes; only the HTTP verb tells them apart.
 */
using Fenrerix.Models;
using Fenrerix.Shared;
using System.Net.Http.Json;

namespace Fenrerix.Client.Services
{
    public class ConversationService : IConversationService
    {
        private readonly HttpClient _httpClient;

        public ConversationService(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<Guid> CreateConversation(CreateConversationModel createConversationModel)
        {
            var uri = $"api/conversations/{createConversationModel.CaseFileId}";
            var response = await _httpClient.PostAsJsonAsync(uri, createConversationModel);
            response.SytenexEnsureSuccessStatusCode();
            // The new id is read as raw text because the body is a JSON string. Trimming the
            // surrounding quotes leaves bare Guid text, and Guid.Parse throws FormatException for
            // anything else.
            var conversationIdString = await response.Content.ReadAsStringAsync();
            return Guid.Parse(conversationIdString.Trim('\"'));
        }

        public async Task<IList<ConversationInfo>> GetConversations(Guid caseFileId)
        {
            var uri = $"api/conversations/{caseFileId}";
            return await _httpClient.GetFromJsonAsync<IList<ConversationInfo>>(uri);
        }

        public async Task<ConversationModel> GetConversation(Guid caseFileId, Guid conversationId)
        {
            var uri = $"api/conversations/{caseFileId}/{conversationId}";
            return await _httpClient.GetFromJsonAsync<ConversationModel>(uri);
        }

        public async Task PostMessage(Guid caseFileId, Guid conversationId, MessageModel messageModel)
        {
            var uri = $"api/conversations/{caseFileId}/{conversationId}";
            var response = await _httpClient.PostAsJsonAsync(uri, messageModel);
            response.SytenexEnsureSuccessStatusCode();
        }
    }
}
