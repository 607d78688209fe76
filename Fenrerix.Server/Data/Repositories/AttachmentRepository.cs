using Fenrerix.Domain;

namespace Fenrerix.Server.Data;

/// <summary>
/// The attachments of the case cards, and the temporary attachments a user uploads while filing a claim
/// (kept by the user and the case card id the client made, until the case file is created).
/// </summary>
public class AttachmentRepository(FenrerixDbContext db) : IAttachmentRepository
{
    private const string NoHistory = "Bilagenes historik føres ikke endnu.";

    public void Add(Attachment attachment) => db.Attachments.Add(attachment);

    public void Delete(Attachment attachment) => db.Attachments.Remove(attachment);

    public IQueryable<Attachment> GetAll() => db.Attachments;

    public IQueryable<Attachment> GetByCaseCard(Guid caseFileId, Guid caseCardId)
        => db.Attachments.Where(x => x.CaseFileId == caseFileId && x.CaseCardId == caseCardId);

    public void AddTemporary(TemporaryAttachment attachment) => db.TemporaryAttachments.Add(attachment);

    public void DeleteTemporary(TemporaryAttachment attachment) => db.TemporaryAttachments.Remove(attachment);

    public IQueryable<TemporaryAttachment> GetTemporary(Guid userId, Guid caseCardId)
        => db.TemporaryAttachments.Where(x => x.UserId == userId && x.CaseCardId == caseCardId);

    public Task<IList<EntityPeriod<Attachment>>> GetTemporalAllAttachmentsByCaseFileAsync(Guid caseFileId)
        => throw new NotSupportedException(NoHistory);

    public Task<IList<EntityPeriod<Attachment>>> GetTemporalAttachmentsByCaseCardIdAsOfAsync(Guid caseFileId, Guid caseCardId, long asOfTicks)
        => throw new NotSupportedException(NoHistory);

    public Task<IList<EntityPeriod<Attachment>>> GetAttachmentTemporalAll(Guid caseFileId, Guid caseCardId, Guid attachmentId)
        => throw new NotSupportedException(NoHistory);

    public Task<IList<EntityPeriod<Attachment>>> GetTemporalAllAttachmentsByCaseFileAndCaseCardAsync(Guid caseFileId, Guid caseCardId)
        => throw new NotSupportedException(NoHistory);
}
