using Fenrerix.Domain;
using Fenrerix.Domain.CaseCards;
using Fenrerix.Domain.Core;
using Fenrerix.Domain.DomainEvents;
using Fenrerix.Server.Data;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.CaseFiles;

/// <summary>
/// The case files, who may see them and in which case-file role, and their creation.
/// </summary>
public class CaseFileService(
    ICaseFileRepository caseFileRepository,
    IDomainEventService domainEventService,
    FenrerixDbContext db) : ICaseFileService
{
    public const string EnvironmentIdentifier = "N";

    public async Task<CaseFile> GetCaseFileByCaseFileNumber(string caseFileNumber)
        => await WithTransactionUsers(await caseFileRepository.GetCaseFiles().SingleOrDefaultAsync(x => x.CaseFileNumber == caseFileNumber));

    public async Task<CaseFile> GetCaseFileByIdAsync(Guid caseFileId)
        => await WithTransactionUsers(await caseFileRepository.GetCaseFiles().SingleOrDefaultAsync(x => x.CaseFileId == caseFileId));

    /// <summary>
    /// The users behind the cards' transactions (last change, a creditor's creation and approval), for "Sidst redigeret"
    /// to name them: loaded into the context, which links them to the transactions.
    /// </summary>
    private async Task<CaseFile> WithTransactionUsers(CaseFile caseFile)
    {
        if (caseFile == null)
            return null;
        var userIds = caseFile.CaseCards.Select(x => x.LastChangeTransaction)
            .Concat(caseFile.CreditorCaseCards.SelectMany(x => new[] { x.CreatedTransaction, x.ApprovedTransaction }))
            .Where(x => x != null && x.User == null).Select(x => x.UserId).Distinct().ToList();
        if (userIds.Count > 0)
            await db.Set<AbstractUser>().Where(x => userIds.Contains(x.UserId)).LoadAsync();
        return caseFile;
    }

    public bool CaseFileExists(Guid caseFileId) => db.CaseFiles.Any(x => x.CaseFileId == caseFileId);

    public IQueryable<CaseFile> GetCaseFilesReadableByUser(User user)
        => caseFileRepository.GetCaseFiles().AsEnumerable().Where(x => DetermineUserRole(x, user) != CaseFileRole.None).AsQueryable();

    public async Task<CaseFile> CreateCaseFileAsync(CaseFile caseFile)
    {
        caseFile.CaseFileNumber = await caseFileRepository.GetNextCaseFileNumber(EnvironmentIdentifier);
        caseFileRepository.Add(caseFile);
        domainEventService.Enqueue(new CreatingCaseFileEvent(caseFile));
        await db.SaveChangesAsync();
        await domainEventService.DispatchAllEvents();
        await db.SaveChangesAsync();
        return caseFile;
    }

    /// <summary>
    /// Gives a new case card the check items of its type's checklist template.
    /// </summary>
    public async Task AddCaseCardCheckItems(CaseCard caseCard)
    {
        var caseCardType = caseCard.GetCaseCardType();
        var templates = await db.ChecklistItems.Where(x => x.CaseCardType == caseCardType).ToListAsync();
        db.CaseCardCheckItems.AddRange(templates.Select(x => new CaseCardCheckItem
        {
            CaseFileId = caseCard.CaseFileId,
            CaseCardId = caseCard.CaseCardId,
            ItemId = x.ItemId,
            Text = x.Text,
            SortPriority = x.SortPriority,
            State = CheckItemEnum.Unchecked
        }));
    }

    public bool TryDetermineUserRole(Guid caseFileId, User user, out CaseFileRole caseFileRole)
    {
        var caseFile = caseFileRepository.GetCaseFiles().SingleOrDefault(x => x.CaseFileId == caseFileId);
        caseFileRole = caseFile == null ? CaseFileRole.None : DetermineUserRole(caseFile, user);
        return caseFileRole != CaseFileRole.None;
    }

    public Task DamageAssessmentModified(DamageAssessmentCaseCard assessment, CaseFile caseFile) => Task.CompletedTask;

    /// <summary>
    /// The secretariat (system administrators and central assessors of the event type), the supervisor of the event type,
    /// the caseworkers of the lead insurance company for the event type, the appointed local assessors, and the injured
    /// party (by CPR number, as the employee who filed for a company, or as an accepted representative).
    /// </summary>
    public static CaseFileRole DetermineUserRole(CaseFile caseFile, User user)
    {
        var lossEventType = caseFile.LossEventType;
        if (user.IsSystemAdministrator || user.CentralAssessorLossEventTypes().Contains(lossEventType))
            return CaseFileRole.Administrator;
        if (user.SupervisorLossEventTypes().Contains(lossEventType))
            return CaseFileRole.SuperVisor;
        if (caseFile.LeadInsuranceCompanyId is { } companyId && user.IsCaseWorkerFor(companyId, lossEventType))
            return CaseFileRole.Caseworker;
        if (caseFile.LocalAssessorCaseCards.Any(x => x.UserId == user.UserId))
            return CaseFileRole.LocalAssessor;
        var injuredParty = caseFile.InjuredPartyCaseCard;
        if (injuredParty != null && (user.Cpr != null && injuredParty.Cpr == user.Cpr || injuredParty.EmployeeUserId == user.UserId)
            || caseFile.RepresentativeCaseCards.Any(x => x.UserId == user.UserId && x.EmailInvitationStatus == EmailInvitationStatusType.AccessGranted))
            return CaseFileRole.InjuredParty;
        return CaseFileRole.None;
    }
}
