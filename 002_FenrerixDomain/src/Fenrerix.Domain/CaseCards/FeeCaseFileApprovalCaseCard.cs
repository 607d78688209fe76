/*
 * Case-file fee approval card whose header is the display name of its type.
 */
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.CaseCards;

[CaseCardType(CaseCardType.FeeCaseFileApproval)]
public class FeeCaseFileApprovalCaseCard : FeeApprovalCaseCard
{
    public override string CaseCardHeader => EnumHelper.GetDisplayName(GetCaseCardType());
}
