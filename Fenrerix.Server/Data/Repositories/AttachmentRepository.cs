using System.Linq.Expressions;
using Fenrerix.Domain;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Data;

/// <summary>
/// The attachments of the case cards, and the temporary attachments a user uploads while filing a claim
/// (kept by the user and the case card id the client made, until the case file is created), and the attachments as they
/// were, from their versions (<see cref="AttachmentVersion"/>).
/// </summary>
public class AttachmentRepository(FenrerixDbContext db) : IAttachmentRepository
{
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
        => PeriodsAsync(x => x.CaseFileId == caseFileId);

    public Task<IList<EntityPeriod<Attachment>>> GetTemporalAttachmentsByCaseCardIdAsOfAsync(Guid caseFileId, Guid caseCardId, long asOfTicks)
    {
        var asOf = new DateTime(asOfTicks, DateTimeKind.Utc);
        return PeriodsAsync(x => x.CaseFileId == caseFileId && x.CaseCardId == caseCardId && x.PeriodStart <= asOf && asOf < x.PeriodEnd);
    }

    public Task<IList<EntityPeriod<Attachment>>> GetAttachmentTemporalAll(Guid caseFileId, Guid caseCardId, Guid attachmentId)
        => PeriodsAsync(x => x.CaseFileId == caseFileId && x.CaseCardId == caseCardId && x.AttachmentId == attachmentId);

    public Task<IList<EntityPeriod<Attachment>>> GetTemporalAllAttachmentsByCaseFileAndCaseCardAsync(Guid caseFileId, Guid caseCardId)
        => PeriodsAsync(x => x.CaseFileId == caseFileId && x.CaseCardId == caseCardId);

    /// <summary>The versions of the attachments (not their deletions), each with the period it was current.</summary>
    private async Task<IList<EntityPeriod<Attachment>>> PeriodsAsync(Expression<Func<AttachmentVersion, bool>> predicate)
        => (await db.AttachmentVersions.AsNoTracking().Where(x => !x.IsDeleted).Where(predicate).OrderBy(x => x.PeriodStart).ToListAsync())
            .Select(x => new EntityPeriod<Attachment>
            {
                PeriodStart = x.PeriodStart,
                PeriodEnd = x.PeriodEnd,
                Entity = new Attachment
                {
                    AttachmentId = x.AttachmentId, CaseFileId = x.CaseFileId, CaseCardId = x.CaseCardId, FileName = x.FileName,
                    Description = x.Description, Extension = x.Extension, Thumbnail = x.Thumbnail, UserTransactionId = x.UserTransactionId ?? Guid.Empty
                }
            }).ToList();
}
