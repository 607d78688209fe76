/*
 * Adds, deletes and queries attachments, and reads their history as EntityPeriod lists. The
 * history can cover all versions for a case file, for a case file and case card, or for a single
 * attachment. Another method returns the versions for one case card as of a point in time given in
 * ticks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Fenrerix.Domain;

public interface IAttachmentRepository
{
    void Add(Attachment attachment);
    void Delete(Attachment attachment);
    IQueryable<Attachment> GetAll();

    Task<IList<EntityPeriod<Attachment>>> GetTemporalAllAttachmentsByCaseFileAsync(
        Guid caseFileId);
    
    Task<IList<EntityPeriod<Attachment>>> GetTemporalAttachmentsByCaseCardIdAsOfAsync(Guid caseFileId, Guid caseCardId,
        long asOfTicks);

    Task<IList<EntityPeriod<Attachment>>> GetAttachmentTemporalAll(Guid caseFileId, Guid caseCardId,
        Guid attachmentId);

    Task<IList<EntityPeriod<Attachment>>> GetTemporalAllAttachmentsByCaseFileAndCaseCardAsync(Guid caseFileId, Guid caseCardId);
}
