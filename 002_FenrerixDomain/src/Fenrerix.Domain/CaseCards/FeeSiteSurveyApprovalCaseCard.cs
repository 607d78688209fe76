/*
 * Site-survey fee approval card whose header is the display name of its type; everything else
 * comes from the base class.
 */
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.CaseCards;

[CaseCardType(CaseCardType.FeeSiteSurveyApproval)]
public class FeeSiteSurveyApprovalCaseCard : FeeApprovalCaseCard
{
    public override string CaseCardHeader => EnumHelper.GetDisplayName(GetCaseCardType());
}
