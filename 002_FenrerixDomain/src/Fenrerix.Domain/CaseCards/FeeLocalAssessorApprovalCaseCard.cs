/*
 * Approval card for a local assessor's fee, linked to the fee card by id, that prices the work
 * from hourly and per-kilometre rates plus expenses.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.CaseCards;

[CaseCardType(CaseCardType.FeeLocalAssessorApproval)]
public class FeeLocalAssessorApprovalCaseCard : FeeApprovalCaseCard
{
    public Guid FeeLocalAssessorCaseCardId { get; set; }

    public override string CaseCardHeader => EnumHelper.GetDisplayName(GetCaseCardType());

    public decimal FeePerHour { get; set; }

    public decimal FeePerKilometer { get; set; }

    public decimal HoursSpent { get; set; }

    public decimal KilometersDriven { get; set; }

    public decimal Expenses { get; set; }

    [NotMapped]
    public new decimal Amount
    {
        get => HoursSpent * FeePerHour + KilometersDriven * FeePerKilometer + Expenses;
    }
}
