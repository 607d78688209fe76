/*
 * Wraps the server's attachment endpoints for a case card as typed async calls over one injected
 * HttpClient. Uploads send the browser file as a multipart form, and reads deserialize JSON
 * attachment models. Two parallel sets of routes exist: permanent attachments keyed by case file
 * and case card, and temporary ones under "temp" keyed by user and case card. Writes call
 * SytenexEnsureSuccessStatusCode on the response before anything else is done with it.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components.Forms;
using Fenrerix.Models;
using Fenrerix.Domain.Core;

namespace Fenrerix.Client.Services;

public class AttachmentService : IAttachmentService
{
  private readonly HttpClient _httpClient;

  public AttachmentService(HttpClient httpClient)
  {
    _httpClient = httpClient;
  }

  public async Task<AttachmentModel> UploadAsync(Guid caseFileId, Guid caseCardId, IBrowserFile file)
  {
    using var content = new MultipartFormDataContent();
    // Passing file.Size as the limit lets OpenReadStream read the whole file, since its default
    // maximum is far smaller; the stream is wrapped in fileContent, which the using on content
    // disposes.
    var fs = file.OpenReadStream(file.Size);
    var fileContent = new StreamContent(fs);
    // With no browser-supplied type, only ".msg" gets a header, compared case-insensitively (for
    // example "Mail.MSG" gives ".msg"); other extensions go without a Content-Type.
    if (file.ContentType.IsNullOrWhiteSpace())
    {
      if (Path.GetExtension(file.Name).ToLowerInvariant() == ".msg")
        fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/vnd.ms-outlook");
    }
    else
      fileContent.Headers.ContentType = new MediaTypeHeaderValue(file.ContentType);
    // The form field name is quoted so the part's Content-Disposition carries name="file".
    content.Add(content: fileContent, name: "\"file\"", fileName: file.Name);
    // The "D" format writes each Guid as 32 hex digits with hyphens in the route.
    var uploadResponse = await _httpClient.PostAsync($"api/attachments/{caseFileId:D}/{caseCardId:D}", content);
    uploadResponse.SytenexEnsureSuccessStatusCode();
    return await uploadResponse.Content.ReadFromJsonAsync<AttachmentModel>();
  }

  public async Task<IEnumerable<AttachmentModel>> GetAttachmentsTemporalAsOf(Guid caseFileId, Guid caseCardId, long temporalAsOf)
  {
    // The point in time travels as a raw tick count in the asOfTicks query string, for example
    // 638000000000000000.
    var uri = $"api/attachments/{caseFileId:D}/{caseCardId:D}/temporal?asOfTicks={temporalAsOf}";
    return await _httpClient.GetFromJsonAsync<IEnumerable<AttachmentModel>>(uri);
  }

  public async Task DeleteAsync(Guid caseFileId, Guid caseCardId, Guid attachmentId)
  {
    var result = await _httpClient.DeleteAsync($"api/attachments/{caseFileId:D}/{caseCardId:D}/{attachmentId:D}");
    result.SytenexEnsureSuccessStatusCode();
  }

  public async Task ModifyAsync(Guid caseFileId, Guid caseCardId, AttachmentModel attachmentModel)
  {
    var response = await _httpClient.PutAsJsonAsync($"api/attachments/{caseFileId:D}/{caseCardId:D}", attachmentModel);
    response.SytenexEnsureSuccessStatusCode();
  }


  public async Task<IEnumerable<AttachmentModel>> GetAttachmentsAsync(Guid caseFileId, Guid caseCardId)
  {
    var uri = $"api/attachments/{caseFileId:D}/{caseCardId:D}";
    return await _httpClient.GetFromJsonAsync<IEnumerable<AttachmentModel>>(uri);
  }
  
  /// <summary>
  /// Builds the same multipart body as UploadAsync but posts to the temp route, with the user's id
  /// in place of a case file id.
  /// </summary>
  public async Task<AttachmentModel> UploadTemporaryAsync(Guid userId, Guid caseCardId, IBrowserFile file)
  {
    using var content = new MultipartFormDataContent();
    var fileContent = new StreamContent(file.OpenReadStream(file.Size));
    if (file.ContentType.IsNullOrWhiteSpace())
    {
      if (Path.GetExtension(file.Name).ToLowerInvariant() == ".msg")
        fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/vnd.ms-outlook");
    }
    else
      fileContent.Headers.ContentType = new MediaTypeHeaderValue(file.ContentType);
    content.Add(content: fileContent, name: "\"file\"", fileName: file.Name);
    var uploadResponse = await _httpClient.PostAsync($"api/attachments/temp/{userId:D}/{caseCardId:D}", content);
    uploadResponse.SytenexEnsureSuccessStatusCode();
    return await uploadResponse.Content.ReadFromJsonAsync<AttachmentModel>();
  }

  public async Task<IEnumerable<AttachmentModel>> GetTemporaryAttachmentsAsync(Guid userId, Guid caseCardId)
  {
    var uri = $"api/attachments/temp/{userId:D}/{caseCardId:D}";
    return await _httpClient.GetFromJsonAsync<IEnumerable<AttachmentModel>>(uri);
  }

  public async Task DeleteTemporaryAsync(Guid userId, Guid caseCardId, Guid attachmentId)
  {
    var result = await _httpClient.DeleteAsync($"api/attachments/temp/{userId:D}/{caseCardId:D}/{attachmentId:D}");
    result.SytenexEnsureSuccessStatusCode();
  }

  public async Task ModifyTemporaryAsync(Guid userId, Guid caseCardId, AttachmentModel attachmentModel)
  {
    var response = await _httpClient.PutAsJsonAsync($"api/attachments/temp/{userId:D}/{caseCardId:D}", attachmentModel);
    response.SytenexEnsureSuccessStatusCode();
  }
}
