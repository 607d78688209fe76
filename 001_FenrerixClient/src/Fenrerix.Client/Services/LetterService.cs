/*
 * Requests letter previews for a case file. Each preview method serializes its case card model
 * with Newtonsoft.Json, posts it to a preview route under api/letters, and returns the Guid the
 * server sends back. The five preview methods differ only in route, model type and error message,
 * so any change to request or response handling must be repeated in each. GetLetters is a plain
 * JSON read of the letters on the case file.
 */
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;

namespace Fenrerix.Client.Services;

public class LetterService(HttpClient httpClient) : ILetterService
{
    private readonly HttpClient _httpClient = httpClient;
    /// <summary>
    /// Relies on GetFromJsonAsync, which throws HttpRequestException for a non-success status.
    /// </summary>
    public async Task<IList<LetterModel>> GetLetters(Guid caseFileId)
    {
        string url = $"api/letters/{caseFileId}";
        return await _httpClient.GetFromJsonAsync<IList<LetterModel>>(url);
    }

    public async Task<Guid> GetInjuredPartyAssessmentHearingPreview(Guid caseFileId, 
                                                                    InjuredPartyAssessmentHearingCaseCardModel model)
    {
        string url = $"api/letters/{caseFileId}/previewInjuredPartyAssessmentHearing";
        // Because the body is built with Newtonsoft.Json, its attributes and default settings, not
        // System.Text.Json ones, decide the property names and formats the server receives.
        string jsonString = JsonConvert.SerializeObject(model);
        // The string is sent as raw UTF-8 bytes. ByteArrayContent carries no content type, so the
        // JSON header is set by hand on the next line.
        ByteArrayContent jsonContent = new (Encoding.UTF8.GetBytes(jsonString));
        jsonContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
        HttpResponseMessage response = await _httpClient.PostAsync(url, jsonContent);
        if (response.IsSuccessStatusCode)
        {
            string data = await response.Content.ReadAsStringAsync();
            // The body must be a JSON string holding a Guid; anything else makes DeserializeObject
            // throw.
            return JsonConvert.DeserializeObject<Guid>(data);
        }
        // Any non-success status ends here with a SytenexClientException whose message includes
        // the status code, for example NotFound, instead of an HttpRequestException.
        throw new SytenexClientException($"Preview af partshøring fejlede med følgende kode: {response.StatusCode}");
    }

    /// <summary>
    /// Same request and response steps as the hearing preview, sending a caseworker case card to
    /// the filing receipt route.
    /// </summary>
    public async Task<Guid> GetCaseFilingReceiptPreview(Guid caseFileId, CaseworkerCaseCardModel model)
    {
        string url = $"api/letters/{caseFileId}/previewCaseFilingReceipt";
        string jsonString = JsonConvert.SerializeObject(model);
        ByteArrayContent jsonContent = new (Encoding.UTF8.GetBytes(jsonString));
        jsonContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
        HttpResponseMessage response = await _httpClient.PostAsync(url, jsonContent);
        if (response.IsSuccessStatusCode)
        {
            string data = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<Guid>(data);
        }
        throw new SytenexClientException($"Preview af kvittering fejlede med følgende kode: {response.StatusCode}");
    }

    /// <summary>
    /// Same steps again, using the assessment approval model and route.
    /// </summary>
    public async Task<Guid> GetCaseworkerAssessmentApprovalPreview(Guid caseFileId,
                                                                   CaseWorkerAssessmentApprovalCaseCardModel model)
    {
        string url = $"api/letters/{caseFileId}/previewCaseworkerAssessmentApproval";
        string jsonString = JsonConvert.SerializeObject(model);
        ByteArrayContent jsonContent = new (Encoding.UTF8.GetBytes(jsonString));
        jsonContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
        HttpResponseMessage response = await _httpClient.PostAsync(url, jsonContent);
        if (response.IsSuccessStatusCode)
        {
            string data = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<Guid>(data);
        }
        throw new SytenexClientException($"Preview af sagsbehandlers godkendelse fejlede med følgende kode: {response.StatusCode}");
    }


    /// <summary>
    /// Same steps, using the reimbursement model and route.
    /// </summary>
    public async Task<Guid> GetReimbursementPreview(Guid caseFileId, ReimburseCaseCardModel model)
    {
        string url = $"api/letters/{caseFileId}/previewReimbursement";
        string jsonString = JsonConvert.SerializeObject(model);
        ByteArrayContent jsonContent = new (Encoding.UTF8.GetBytes(jsonString));
        jsonContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
        HttpResponseMessage response = await _httpClient.PostAsync(url, jsonContent);
        if (response.IsSuccessStatusCode)
        {
            string data = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<Guid>(data);
        }
        throw new SytenexClientException($"Preview af udbetaling fejlede med følgende kode: {response.StatusCode}");
    }

    /// <summary>
    /// Same steps, using the case completion model and route.
    /// </summary>
    public async Task<Guid> GetCaseCompletionPreview(Guid caseFileId, CaseCompletionCaseCardModel model)
    {
        string url = $"api/letters/{caseFileId}/previewCaseCompletion";
        string jsonString = JsonConvert.SerializeObject(model);
        ByteArrayContent jsonContent = new (Encoding.UTF8.GetBytes(jsonString));
        jsonContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
        HttpResponseMessage response = await _httpClient.PostAsync(url, jsonContent);
        if (response.IsSuccessStatusCode)
        {
            string data = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<Guid>(data);
        }
        throw new SytenexClientException($"Preview af sagsafslutning fejlede med følgende kode: {response.StatusCode}");
    }
}
