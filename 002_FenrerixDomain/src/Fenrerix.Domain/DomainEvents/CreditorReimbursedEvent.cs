/*
 * Domain event for a creditor reimbursement, carrying both the case file and the reimbursement
 * case card involved.
 */
using Fenrerix.Domain.CaseCards;

namespace Fenrerix.Domain.DomainEvents;

public class CreditorReimbursedEvent : IDomainEvent
{
    public CaseFile CaseFile { get; }

    public ReimburseCaseCard ReimburseCaseCard { get; }

    public CreditorReimbursedEvent(CaseFile caseFile, ReimburseCaseCard reimburseCaseCard)
    {
        CaseFile = caseFile;
        ReimburseCaseCard = reimburseCaseCard;
    }
}
