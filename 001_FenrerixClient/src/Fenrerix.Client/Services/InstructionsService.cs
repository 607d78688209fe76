/*
 * Fetches instruction texts through the named "InstructionsClient" HTTP client and keeps two
 * in-memory lists: case card instructions keyed by CaseCardType and creation-step instructions
 * keyed by CreateStepEnum. Each list is downloaded on first need and then served from memory.
 * GetAllAsync and ModifyAsync always go to the server, and ModifyAsync does not refresh the cached
 * lists.
 */
using System.Net.Http;

using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Shared;
using System.Net.Http.Json;

namespace Fenrerix.Client.Services
{
    public class InstructionsService : IInstructionsService
    {
        private readonly HttpClient _httpClient;
        private readonly List<CreationStepInstructionModel> _creationStepInstructions = new List<CreationStepInstructionModel>();

        private readonly List<CaseCardInstructionModel> _caseCardInstructions = new List<CaseCardInstructionModel>();
        private bool _creationStepInstructionsLoaded = false;
        private bool _caseCardInstructionsLoaded = false;

        public InstructionsService(IHttpClientFactory httpClientFactory)
        {
            _httpClient = httpClientFactory.CreateClient("InstructionsClient");
        }

        public async Task<InstructionsInfo> GetAllAsync()
        {
            return await _httpClient.GetFromJsonAsync<InstructionsInfo>("api/instructions");
        }

        public async Task LoadCaseCardInstructions()
        {
            if (!_caseCardInstructionsLoaded)
            {
                var allData = await _httpClient.GetFromJsonAsync<IList<CaseCardInstructionModel>>("api/instructions/casecards");

                // Clearing before adding keeps the list from holding two copies if it is filled
                // twice. The flag is set last, so a failed request leaves it false and the next
                // call retries.
                _caseCardInstructions.Clear();
                _caseCardInstructions.AddRange(allData);
                _caseCardInstructionsLoaded = true;
            }
        }

        public async Task<string> GetInstruction<T>(T @enum)
            where T : struct, Enum
        {
            if (@enum is CaseCardType caseCardType)
            {
                if (!_caseCardInstructionsLoaded)
                {
                    var caseCardData = await _httpClient.GetFromJsonAsync<IList<CaseCardInstructionModel>>("api/instructions/casecards");

                    _caseCardInstructions.Clear();
                    _caseCardInstructions.AddRange(caseCardData);
                    _caseCardInstructionsLoaded = true;
                }

                // A case card type with no stored instruction yields an empty string instead of
                // null.
                return _caseCardInstructions.FirstOrDefault(x => x.Enum == caseCardType)?.Text ?? string.Empty;
            }

            if (!_creationStepInstructionsLoaded)
            {
                var allData = await _httpClient.GetFromJsonAsync<IList<CreationStepInstructionModel>>("api/instructions/createstep");

                _creationStepInstructions.Clear();
                _creationStepInstructions.AddRange(allData);
                _creationStepInstructionsLoaded = true;
            }

            // Any enum that is not a CaseCardType reaches this conversion; a CreateStepEnum passes
            // through unchanged, and the lookup again falls back to an empty string.
            var createStep = (CreateStepEnum)Convert.ChangeType(@enum, typeof(CreateStepEnum));
            return _creationStepInstructions.FirstOrDefault(x => x.Enum == createStep)?.Text ?? string.Empty;
        }

        public async Task ModifyAsync<T>(IInstructionModel<T> model)
            where T : Enum
        {
            // Chooses the endpoint from the runtime type of model.Enum; a model whose enum is
            // neither type sends nothing and returns without error.
            if (model.Enum is CaseCardType)
            {
                var result = await _httpClient.PutAsJsonAsync("api/instructions/casecard", model);
                result.SytenexEnsureSuccessStatusCode();
            }
            else if (model.Enum is CreateStepEnum)
            {
                var result = await _httpClient.PutAsJsonAsync("api/instructions/createstep", model);
                result.SytenexEnsureSuccessStatusCode();
            }
        }
    }
}
