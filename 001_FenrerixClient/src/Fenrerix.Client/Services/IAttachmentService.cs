/*
 * Contract for attachment operations on case cards, in two matching sets. One set is addressed by
 * case file and case card; the other handles temporary attachments addressed by user and case
 * card.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components.Forms;
using Fenrerix.Models;
using Fenrerix.Domain.Core;

namespace Fenrerix.Client.Services;

public interface IAttachmentService
{
    Task<AttachmentModel> UploadAsync(Guid caseFileId, Guid caseCardId, IBrowserFile file);
    Task<IEnumerable<AttachmentModel>> GetAttachmentsTemporalAsOf(Guid caseFileId, Guid caseCardId, long temporalAsOf);
    Task DeleteAsync(Guid caseFileId, Guid caseCardId, Guid attachmentId);
    Task ModifyAsync(Guid caseFileId, Guid caseCardId, AttachmentModel attachmentModel);
    Task<IEnumerable<AttachmentModel>> GetAttachmentsAsync(Guid caseFileId, Guid caseCardId);
    /// <summary>
    /// The temporary methods mirror the upload, get, delete and modify methods above, with a user
    /// id in place of the case file id.
    /// </summary>
    Task<AttachmentModel> UploadTemporaryAsync(Guid userId, Guid caseCardId, IBrowserFile file);
    Task<IEnumerable<AttachmentModel>> GetTemporaryAttachmentsAsync(Guid userId, Guid caseCardId);
    Task DeleteTemporaryAsync(Guid userId, Guid caseCardId, Guid attachmentId);
    Task ModifyTemporaryAsync(Guid userId, Guid caseCardId, AttachmentModel attachmentModel);
}
