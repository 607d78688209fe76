/*
 * Turns the server's status messages for a case file into ClientStatusMessage objects. Each model
 * names a method of ClientStatusMessages, which is invoked by reflection with the model's JSON
 * parameters converted to that method's parameter types. ConvertParameter accepts only Guid,
 * string, int and DateTimeOffset, and throws NotSupportedException for any other type.
 */
using Fenrerix.Models;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;


namespace Fenrerix.Client.Services
{
    public class ClientStatusMessageService : IClientStatusMessageService
    {
        private readonly ClientStatusMessages _statusMessageDescriptorService;
        private readonly HttpClient _httpClient;

        public ClientStatusMessageService(ClientStatusMessages statusMessageDescriptorService, HttpClient httpClient)
        {
            _statusMessageDescriptorService = statusMessageDescriptorService;
            _httpClient = httpClient;
        }

        public async Task<IList<ClientStatusMessage>> GetStatusMessages(Guid caseFileId)
        {
            // The relative path is resolved against the HttpClient's base address, and the body is
            // read as a JSON array of models.
            IEnumerable<StatusMessageModel> models = await _httpClient.GetFromJsonAsync<IEnumerable<StatusMessageModel>>($"api/CaseFiles/{caseFileId}/StatusMessages");

            List<ClientStatusMessage> result = new List<ClientStatusMessage>();
            foreach (StatusMessageModel model in models)
            {
                // The method is looked up by name alone, so MethodName must equal a public
                // instance method of ClientStatusMessages, such as MissingExpense.
                MethodInfo definitionMethodInfo = typeof(ClientStatusMessages).GetMethod(model.MethodName);

                List<object> parameters = [];
                foreach (ParameterInfo parameterInfo in definitionMethodInfo.GetParameters())
                {
                    // Arguments are matched by position: for MissingExpense, Parameters[0] becomes
                    // the Guid and Parameters[1] the title string.
                    parameters.Add(ConvertParameter(parameterInfo.ParameterType, model.Parameters[parameterInfo.Position]));
                }
                ClientStatusMessage statusMessage = (ClientStatusMessage)definitionMethodInfo.Invoke(_statusMessageDescriptorService, parameters.ToArray());
                // The definition methods set only the text and the remedies, so the server's card
                // type, roles and deadline are copied on afterwards.
                statusMessage.CaseCardType = model.CaseCardType;
                statusMessage.ReadCaseFileRole = model.ReadCaseFileRole;
                statusMessage.ResponsibleCaseFileRole = model.ResponsibleCaseFileRole;
                statusMessage.Deadline = model.Deadline;

                result.Add(statusMessage);
            }

            return result;
        }

        private object ConvertParameter(Type parameterType, JsonElement element)
        {
            if (parameterType == typeof(Guid))
            {
                // For a JSON string, ToString yields the bare text, which Guid.Parse then reads;
                // malformed text throws FormatException.
                return Guid.Parse(element.ToString());
            }
            if (parameterType == typeof(string))
            {
                return element.ToString();
            }
            if (parameterType == typeof(int))
            {
                return int.Parse(element.ToString());
            }
            if (parameterType == typeof(DateTimeOffset))
            {
                return DateTimeOffset.Parse(element.ToString());
            }
            throw new NotSupportedException();
        }
    }
}
