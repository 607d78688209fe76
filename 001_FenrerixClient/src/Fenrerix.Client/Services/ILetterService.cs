/*
 * Declares letter operations for a case file. It lists the file's LetterModel records and has five
 * preview calls. Each preview call takes the case-file id and a case-card model and answers with a
 * Guid, not the letter itself.
 */
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;

namespace Fenrerix.Client.Services;

public interface ILetterService
{
    Task<IList<LetterModel>> GetLetters(Guid caseFileId);
    Task<Guid> GetInjuredPartyAssessmentHearingPreview(Guid caseFileId, InjuredPartyAssessmentHearingCaseCardModel model);
    Task<Guid> GetCaseFilingReceiptPreview(Guid caseFileId, CaseworkerCaseCardModel model);
    Task<Guid> GetCaseworkerAssessmentApprovalPreview(Guid caseFileId, CaseWorkerAssessmentApprovalCaseCardModel model);
    Task<Guid> GetReimbursementPreview(Guid caseFileId, ReimburseCaseCardModel model);
    Task<Guid> GetCaseCompletionPreview(Guid caseFileId, CaseCompletionCaseCardModel model);
}
