/*
 * Two creditor-specific actions on one card within a case file: approving the creditor and
 * deactivating it.
 */
using System;
using System.Threading.Tasks;

namespace Fenrerix.Models.CaseCards;

public interface ICreditorCaseCardController
{
    Task ApproveCreditor(Guid caseFileId, Guid caseCardId);

    Task DeactivateCreditor(Guid caseFileId, Guid caseCardId);
}
