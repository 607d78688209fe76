/*
 * Activity entry for an approved site survey fee. The constructor marks it as SiteSurveyFee,
 * copies the case card id and amount from the approval card, and saves the description. Accept
 * passes the entry on to the visitor.
 */
using Fenrerix.Domain.CaseCards;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.Accounting;

public class FeeSiteSurveyApprovalAccountingTransactionEntry : AbstractActivityAccountingTransactionEntry
{
    public FeeSiteSurveyApprovalAccountingTransactionEntry()
    {   
    }

    public FeeSiteSurveyApprovalAccountingTransactionEntry(FeeSiteSurveyApprovalCaseCard feeSiteSurveyApprovalCaseCard, string description)
    {
        ActivityType = Core.ActivityType.SiteSurveyFee;
        CaseCardId = feeSiteSurveyApprovalCaseCard.CaseCardId;
        Amount = feeSiteSurveyApprovalCaseCard.Amount;
        Description = description;
    }

    public override void Accept(IAccountingTransactionVisitor visitor)
    {
        visitor.Visit(this);
    }
}
