/*
 * Turns the domain's accounting overview of a case file into the client's AccountingOverviewInfo,
 * with one entry per DamageType value filled from the overview's per-type figures. Outside the
 * injured party's view, each entry also gets the assessment-by-category breakdown and the damaged
 * objects still without an assessment. Each entry is flagged empty when it has nothing to show,
 * and the overall figures are then summed from the entries.
 */
using Fenrerix.Domain;
using Fenrerix.Domain.Accounting;
using Fenrerix.Domain.Core;
using Fenrerix.Shared;

namespace Fenrerix.Server.Accounting;

/// <summary>
/// The domain's accounting overview of a case file (CaseFile.GetAccountingOverview, which runs the
/// OverviewAccountingTransactionVisitor over the case's accounting transactions) as the client reads it.
/// </summary>
public static class AccountingOverviewMapping
{
    /// <summary>
    /// Every damage type is in the dictionary (the client indexes it by damage type); those with nothing are marked empty.
    /// The injured party's view leaves out the assessment categories and the damaged objects not yet assessed. A closed case
    /// has no remaining reimbursement (the overview says so).
    /// </summary>
    public static AccountingOverviewInfo ToInfo(CaseFile caseFile, bool injuredPartyView)
    {
        var overview = caseFile.GetAccountingOverview();
        var info = new AccountingOverviewInfo();
        foreach (var type in Enum.GetValues<DamageType>())
        {
            // A type absent from the overview gets a new, default DamageTypeAccounting, so every
            // type still appears in the dictionary.
            var accounting = overview.DamageTypeAccountingDict.GetValueOrDefault(type) ?? new AccountingOverview.DamageTypeAccounting();
            // Remaining reimbursement is forced to 0 on a closed case; the other eight figures are
            // copied unchanged.
            var typeInfo = new AccountingOverviewInfo.DamageTypeAccountingInfo
            {
                AssessedLoss = accounting.AssessedLoss,
                AccumulatedLoss = accounting.AccumulatedLoss,
                RemainingLoss = accounting.RemainingLoss,
                AssessedDeductible = accounting.AssessedDeductible,
                AccumulatedDeductible = accounting.AccumulatedDeductible,
                RemainingDeductible = accounting.RemainingDeductible,
                AssessedReimbursement = accounting.AssessedReimbursement,
                AccumulatedReimbursement = accounting.AccumulatedReimbursement,
                RemainingReimbursement = caseFile.CaseClosed ? 0 : accounting.RemainingReimbursement
            };
            if (!injuredPartyView)
            {
                // Assessments whose DamageType cannot be read (DamageTypeOf gives null) match no
                // type and appear in no list. Each assessment's loss figures are summed over its
                // categories, and a null category key becomes "".
                typeInfo.DamageAssessmentAccountingList = overview.DamageAssessmentAccountingDict
                    .Where(x => DamageTypeOf(x.Key) == type)
                    .Select(x => new AccountingOverviewInfo.DamageAssessmentAccountingInfo
                    {
                        DamageAssessmentId = x.Key.CaseCardId,
                        DamageAssessmentTitle = x.Key.Title,
                        AssessedLoss = x.Value.Values.Sum(c => c.AssessedLoss),
                        AccumulatedLoss = x.Value.Values.Sum(c => c.AccumulatedLoss),
                        RemainingLoss = x.Value.Values.Sum(c => c.RemainingLoss),
                        CategoryAccountingList = x.Value.ToDictionary(c => c.Key ?? "", c => new AccountingOverviewInfo.CategoryLossInfo
                        {
                            AssessedLoss = c.Value.AssessedLoss,
                            AccumulatedLoss = c.Value.AccumulatedLoss,
                            RemainingLoss = c.Value.RemainingLoss
                        })
                    }).ToList();
                // For an object without an assessment, its expected assessment is shown as both
                // assessed and remaining loss; accumulated loss is not set.
                typeInfo.DamagedObjectAccountingList = overview.DamagedObjectWithoutAssessmentList
                    .Where(x => x.DamageType == type)
                    .Select(x => new AccountingOverviewInfo.DamagedObjectAccountingInfo
                    {
                        DamageObjectTitle = x.Title, AssessedLoss = x.ExpectedDamageAssessment, RemainingLoss = x.ExpectedDamageAssessment
                    }).ToList();
            }
            // Only loss, accumulated loss, the possibly zeroed remaining reimbursement and the two
            // lists count; deductible figures do not. On a closed case, a type whose only figure
            // is a remaining reimbursement of 1000, with no lists, is therefore empty.
            typeInfo.IsEmpty = typeInfo.AssessedLoss == 0 && typeInfo.AccumulatedLoss == 0 && typeInfo.RemainingReimbursement == 0
                               && typeInfo.DamageAssessmentAccountingList.Count == 0 && typeInfo.DamagedObjectAccountingList.Count == 0;
            info.DamageTypeAccountingDict[type] = typeInfo;
        }

        // Totals come from the mapped entries rather than from the domain overview, so a closed
        // case's overall remaining reimbursement is 0 as well.
        var all = info.DamageTypeAccountingDict.Values.ToList();
        info.OverallAssessedLoss = all.Sum(x => x.AssessedLoss);
        info.OverallAccumulatedLoss = all.Sum(x => x.AccumulatedLoss);
        info.OverallRemainingLoss = all.Sum(x => x.RemainingLoss);
        info.OverallAssessedDeductible = all.Sum(x => x.AssessedDeductible);
        info.OverallAccumulatedDeductible = all.Sum(x => x.AccumulatedDeductible);
        info.OverallRemainingDeductible = all.Sum(x => x.RemainingDeductible);
        info.OverallAssessedReimbursement = all.Sum(x => x.AssessedReimbursement);
        info.OverallAccumulatedReimbursement = all.Sum(x => x.AccumulatedReimbursement);
        info.OverallRemainingReimbursement = all.Sum(x => x.RemainingReimbursement);
        return info;
    }

    /// <summary>
    /// Reading DamageType can throw InvalidOperationException; that case becomes null instead of
    /// failing the whole overview.
    /// </summary>
    private static DamageType? DamageTypeOf(Domain.CaseCards.DamageAssessmentCaseCard assessment)
    {
        try
        {
            return assessment.DamageType;
        }
        catch (InvalidOperationException)
        {
            return null;
        }
    }
}
