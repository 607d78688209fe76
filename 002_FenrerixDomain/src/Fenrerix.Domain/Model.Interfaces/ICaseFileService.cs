/*
 * Case file operations: lookups by number or id, an existence check, the case files a user may
 * read, creation, adding check items for a case card, and handling a modified damage assessment.
 * TryDetermineUserRole returns whether a role was found and gives that role through its out
 * parameter.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Fenrerix.Domain.CaseCards;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public interface ICaseFileService
{
    Task<CaseFile> GetCaseFileByCaseFileNumber(string caseFileNumber);
    Task<CaseFile> GetCaseFileByIdAsync(Guid caseFileId);
    bool CaseFileExists(Guid caseFileId);
    IQueryable<CaseFile> GetCaseFilesReadableByUser(User user);
    Task<CaseFile> CreateCaseFileAsync(CaseFile caseFile);
    Task AddCaseCardCheckItems(CaseCard caseCard);
    bool TryDetermineUserRole(Guid caseFileId, User user, out CaseFileRole caseFileRole);
    Task DamageAssessmentModified(DamageAssessmentCaseCard assessment, CaseFile caseFile);
}
