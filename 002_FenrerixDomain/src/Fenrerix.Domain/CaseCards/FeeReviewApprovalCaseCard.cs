/*
 * Approval card for a review fee that points to its fee review card by id and takes its header
 * from the display name of its type.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.CaseCards;

[CaseCardType(CaseCardType.FeeReviewApproval)]
public class FeeReviewApprovalCaseCard : FeeApprovalCaseCard
{
    public Guid FeeReviewCaseCardId { get; set; }

    public override string CaseCardHeader => EnumHelper.GetDisplayName(GetCaseCardType());
}
