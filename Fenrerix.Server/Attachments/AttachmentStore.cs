using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Domain.DomainEvents;
using Fenrerix.Models;
using Fenrerix.Server.Data;
using Fenrerix.Shared;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Attachments;

/// <summary>
/// Uploads, renames, deletes and moves attachments: the metadata in the domain's <see cref="Attachment"/> and
/// <see cref="TemporaryAttachment"/>, the file in <see cref="AttachmentFiles"/>, and a thumbnail for pictures.
/// The callers have checked who may do it (<see cref="AttachmentRules"/>).
/// </summary>
public class AttachmentStore(
    AttachmentRepository repository,
    AttachmentFiles files,
    AttachmentConfigurationInfo configuration,
    ICurrentUserTransaction currentUserTransaction,
    IDomainEventService domainEventService,
    FenrerixDbContext db,
    ILogger<AttachmentStore> logger)
{
    public AttachmentModel ToModel(AttachmentBase attachment) => new()
    {
        CaseFileId = (attachment as Attachment)?.CaseFileId ?? Guid.Empty,
        CaseCardId = attachment.CaseCardId,
        AttachmentId = attachment.AttachmentId,
        FileName = attachment.FileName,
        Description = attachment.Description,
        Extension = attachment.Extension,
        PhysicalFileExists = files.Exists(attachment.AttachmentId),
        IsTemporary = attachment is TemporaryAttachment,
        UserId = (attachment as TemporaryAttachment)?.UserId
    };

    public ThumbnailType ThumbnailTypeOf(AttachmentBase attachment)
        => configuration.PermittedExtensions.TryGetValue(attachment.Extension ?? "", out var extension) ? extension.ThumbnailType : ThumbnailType.Other;

    public string ContentTypeOf(AttachmentBase attachment)
        => configuration.PermittedExtensions.TryGetValue(attachment.Extension ?? "", out var extension) && !string.IsNullOrEmpty(extension.Mimetype)
            ? extension.Mimetype
            : "application/octet-stream";

    /// <summary>
    /// A file uploaded to a case card; raises <see cref="AttachmentUploadedEvent"/>.
    /// </summary>
    public async Task<Attachment> UploadAsync(CaseFile caseFile, CaseCard card, IFormFile file, CancellationToken cancellationToken)
    {
        var attachment = new Attachment { CaseFile = caseFile, CaseFileId = caseFile.CaseFileId, CaseCardId = card.CaseCardId };
        await SaveFileAsync(attachment, file, cancellationToken);
        repository.Add(attachment);
        domainEventService.Enqueue(new AttachmentUploadedEvent(attachment));
        await SaveChangesOrForgetFileAsync(attachment);
        await domainEventService.DispatchAllEvents();
        await db.SaveChangesAsync();
        return attachment;
    }

    /// <summary>
    /// A file uploaded while filing a claim, kept by the user and the id the client gave the case card to be.
    /// </summary>
    public async Task<TemporaryAttachment> UploadTemporaryAsync(Guid userId, Guid caseCardId, IFormFile file, CancellationToken cancellationToken)
    {
        var attachment = new TemporaryAttachment { UserId = userId, CaseCardId = caseCardId };
        await SaveFileAsync(attachment, file, cancellationToken);
        repository.AddTemporary(attachment);
        await SaveChangesOrForgetFileAsync(attachment);
        return attachment;
    }

    public async Task RenameAsync(AttachmentBase attachment, AttachmentModel model)
    {
        attachment.FileName = AttachmentRules.CleanName(model.FileName);
        attachment.Description = string.IsNullOrWhiteSpace(model.Description) ? null : model.Description.Trim();
        attachment.LastChangeTransaction = await currentUserTransaction.CreateOrGetCurrentUserTransactionAsync();
        await db.SaveChangesAsync();
    }

    public async Task DeleteAsync(AttachmentBase attachment)
    {
        if (attachment is TemporaryAttachment temporary)
            repository.DeleteTemporary(temporary);
        else
        {
            attachment.LastChangeTransaction = await currentUserTransaction.CreateOrGetCurrentUserTransactionAsync();
            repository.Delete((Attachment)attachment);
        }
        await db.SaveChangesAsync();
        files.Delete(attachment.AttachmentId);
    }

    /// <summary>
    /// The temporary attachments the user uploaded for these cards become the cards' attachments, with the same ids and
    /// files. Saved with the case file: call it before the case file is saved.
    /// </summary>
    public async Task MoveTemporaryOntoCardsAsync(Guid userId, CaseFile caseFile, IEnumerable<CaseCard> cards)
    {
        var caseCardIds = cards.Select(x => x.CaseCardId).ToList();
        var temporary = await db.TemporaryAttachments.Where(x => x.UserId == userId && caseCardIds.Contains(x.CaseCardId)).ToListAsync();
        if (temporary.Count == 0)
            return;
        var transaction = await currentUserTransaction.CreateOrGetCurrentUserTransactionAsync();
        foreach (var attachment in temporary)
        {
            var moved = new Attachment
            {
                AttachmentId = attachment.AttachmentId,
                CaseFileId = caseFile.CaseFileId,
                CaseFile = caseFile,
                CaseCardId = attachment.CaseCardId,
                FileName = attachment.FileName,
                Description = attachment.Description,
                Extension = attachment.Extension,
                Thumbnail = attachment.Thumbnail,
                LastChangeTransaction = transaction
            };
            caseFile.Attachments.Add(moved);
            repository.Add(moved);
            repository.DeleteTemporary(attachment);
        }
    }

    /// <summary>
    /// What the claim wizard uploaded for its damaged objects (their case card ids were made by the client).
    /// </summary>
    public Task MoveWizardAttachmentsAsync(User user, CaseFile caseFile)
        => MoveTemporaryOntoCardsAsync(user.UserId, caseFile, caseFile.DamagedObjectCaseCards);

    private async Task SaveFileAsync(AttachmentBase attachment, IFormFile file, CancellationToken cancellationToken)
    {
        attachment.AttachmentId = Guid.NewGuid();
        var name = AttachmentRules.TrustedFileName(file.FileName);
        attachment.FileName = name.Length > AttachmentRules.MaxFileNameLength ? name[..AttachmentRules.MaxFileNameLength] : name;
        attachment.Extension = AttachmentRules.Extension(file.FileName);
        attachment.LastChangeTransaction = await currentUserTransaction.CreateOrGetCurrentUserTransactionAsync();
        await using (var content = file.OpenReadStream())
            await files.SaveAsync(attachment.AttachmentId, content, cancellationToken);
        if (ThumbnailTypeOf(attachment) == ThumbnailType.Image)
            attachment.Thumbnail = MakeThumbnail(attachment);
    }

    private byte[]? MakeThumbnail(AttachmentBase attachment)
    {
        try
        {
            return Thumbnails.Make(files.PathOf(attachment.AttachmentId));
        }
        catch (Exception e)
        {
            // The picture itself stands in for its thumbnail.
            logger.LogWarning(e, "No thumbnail for attachment {AttachmentId}", attachment.AttachmentId);
            return null;
        }
    }

    private async Task SaveChangesOrForgetFileAsync(AttachmentBase attachment)
    {
        try
        {
            await db.SaveChangesAsync();
        }
        catch
        {
            files.Delete(attachment.AttachmentId);
            throw;
        }
    }
}
