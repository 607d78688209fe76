/*
 * Tests deductible calculation and the per-damage-type totals of a case file. The first two tests
 * call a DeductibleRule directly, with and without the minimum and with earlier payments. The last
 * two fill an in-memory CaseFile through the two helpers and read back totals for Building only.
 */
using Fenrerix.Domain;
using Fenrerix.Domain.CaseCards;
using Fenrerix.Domain.Core;

namespace Fenrerix.Tests;

public class ReimbursementTests
{
    /// <summary>
    /// The asserts show 10 percent, floored at 1000 when the minimum is enforced and capped at
    /// 5000.
    /// </summary>
    private static readonly DeductibleRule Rule = new(10, 1000, 5000);

    [Fact]
    public void The_deductible_is_the_percentage_within_minimum_and_maximum()
    {
        var nothingPaid = new LossReimbursement(0, 0);

        Assert.Equal(2000, Rule.CalculateDeductible(20000, nothingPaid, true));
        Assert.Equal(1000, Rule.CalculateDeductible(5000, nothingPaid, true));
        Assert.Equal(500, Rule.CalculateDeductible(5000, nothingPaid, false));
        // 600.038 comes out as 600.04, so the result is rounded to two decimals.
        Assert.Equal(600.04m, Rule.CalculateDeductible(6000.38m, nothingPaid, false));
        Assert.Equal(5000, Rule.CalculateDeductible(100000, nothingPaid, false));
    }

    [Fact]
    public void The_deductible_counts_what_earlier_payments_took()
    {
        var earlier = new LossReimbursement(48000, 44000);

        // 48000 lost and 44000 reimbursed means 4000 was already withheld, which leaves 1000 of
        // the 5000 maximum; with 6000 withheld the result stays at 0, not negative.
        Assert.Equal(1000, Rule.CalculateDeductible(30000, earlier, false));
        Assert.Equal(0, Rule.CalculateDeductible(30000, new LossReimbursement(60000, 54000), false));
    }

    [Fact]
    public void The_awarded_reimbursement_is_the_assessed_loss_less_the_deductible()
    {
        var caseFile = new CaseFile();
        Assess(caseFile, DamageType.Building, 30000);
        Assess(caseFile, DamageType.Building, 10000);
        // This assessment is left out of the Building totals, so the loss is 30000 + 10000.
        Assess(caseFile, DamageType.FacilityBuilding, 99000);
        var setting = new LossEventTypeDamageType
        {
            DamageType = DamageType.Building, StandardDeductiblePercent = 0.10m, MinDeductibleAmount = 5000
        };

        // 10 percent of 40000 is 4000, which is raised to the 5000 minimum.
        var awarded = caseFile.GetAwardedLossReimbursement(setting);

        Assert.Equal(40000, awarded.LossAmount);
        Assert.Equal(35000, awarded.ReimburseAmount);
        Assert.Equal(5000, awarded.DeductibleAmount);
    }

    [Fact]
    public void The_accumulated_reimbursement_sums_the_payments_of_the_damage_type()
    {
        var caseFile = new CaseFile();
        caseFile.ReimburseCaseCards.Add(Payment(DamageType.Building, 8000, 7000));
        caseFile.ReimburseCaseCards.Add(Payment(DamageType.Building, 2000, 2000));
        caseFile.ReimburseCaseCards.Add(Payment(DamageType.FacilityBuilding, 500, 100));

        var accumulated = caseFile.GetAccumulatedLossReimbursement(DamageType.Building);

        // Building losses are 8000 + 2000 and reimbursements 7000 + 2000; the deductible is their
        // difference.
        Assert.Equal(new LossReimbursement(10000, 9000), accumulated);
        Assert.Equal(1000, accumulated.DeductibleAmount);
    }

    private static void Assess(CaseFile caseFile, DamageType damageType, decimal loss)
    {
        var damagedObject = new DamagedObjectCaseCard { DamageType = damageType };
        caseFile.DamagedObjectCaseCards.Add(damagedObject);
        // The assessment has no damage type of its own; it reaches Building or FacilityBuilding
        // through the damaged object's card ID.
        caseFile.DamageAssessmentCaseCards.Add(new DamageAssessmentCaseCard
        {
            CaseFile = caseFile, DamagedObjectCaseCardId = damagedObject.CaseCardId,
            Items = { new DamageAssessmentItem { UnitAquisitionCost = loss } }
        });
    }

    private static ReimburseCaseCard Payment(DamageType damageType, decimal loss, decimal reimbursed)
        => new()
        {
            DamageType = damageType, ReimburseAmount = reimbursed,
            ExpenseItems = { new ReimburseExpenseItem { ExpenseAmount = loss } }
        };
}
