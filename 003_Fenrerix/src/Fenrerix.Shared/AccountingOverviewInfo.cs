/*
 * Holds the accounting in four levels, each a plain settable class with no logic. The levels are
 * the case-file totals, then one DamageTypeAccountingInfo per damage type, then that type's damage
 * assessments and damaged objects, then an assessment's expense categories. Loss, deductible and
 * reimbursement each come as assessed, accumulated and remaining amounts; the levels below damage
 * type carry loss only.
 */
using Fenrerix.Domain.Core;

namespace Fenrerix.Shared;

/// <summary>
/// The accounting of a case file: assessed, accumulated (paid out) and remaining amounts, overall and per damage type.
/// The parts are nested types, as the client names them (AccountingOverviewInfo.DamageTypeAccountingInfo, ...).
/// </summary>
public class AccountingOverviewInfo
{
    public decimal OverallAssessedLoss { get; set; }
    public decimal OverallAccumulatedLoss { get; set; }
    public decimal OverallRemainingLoss { get; set; }
    public decimal OverallAssessedDeductible { get; set; }
    public decimal OverallAccumulatedDeductible { get; set; }
    public decimal OverallRemainingDeductible { get; set; }
    public decimal OverallAssessedReimbursement { get; set; }
    public decimal OverallAccumulatedReimbursement { get; set; }
    public decimal OverallRemainingReimbursement { get; set; }

    /// <summary>
    /// Holds at most one entry per DamageType, since the type is the key. It starts as an empty
    /// dictionary, not null.
    /// </summary>
    public Dictionary<DamageType, DamageTypeAccountingInfo> DamageTypeAccountingDict { get; set; } = new();

    public class DamageTypeAccountingInfo
    {
        /// <summary>
        /// IsEmpty is a stored flag, not computed from the amounts or lists below.
        /// </summary>
        public bool IsEmpty { get; set; }
        public decimal AssessedLoss { get; set; }
        public decimal AccumulatedLoss { get; set; }
        public decimal RemainingLoss { get; set; }
        public decimal AssessedDeductible { get; set; }
        public decimal AccumulatedDeductible { get; set; }
        public decimal RemainingDeductible { get; set; }
        public decimal AssessedReimbursement { get; set; }
        public decimal AccumulatedReimbursement { get; set; }
        public decimal RemainingReimbursement { get; set; }
        /// <summary>
        /// Both lists start empty rather than null.
        /// </summary>
        public IList<DamageAssessmentAccountingInfo> DamageAssessmentAccountingList { get; set; } = [];
        public IList<DamagedObjectAccountingInfo> DamagedObjectAccountingList { get; set; } = [];
    }

    public class DamageAssessmentAccountingInfo
    {
        public Guid DamageAssessmentId { get; set; }
        public string? DamageAssessmentTitle { get; set; }
        public decimal AssessedLoss { get; set; }
        public decimal AccumulatedLoss { get; set; }
        public decimal RemainingLoss { get; set; }

        /// <summary>Per expense category; the key is "" for expenses without a category.</summary>
        public Dictionary<string, CategoryLossInfo> CategoryAccountingList { get; set; } = new();
    }

    /// <summary>
    /// Has only a title and assessed and remaining loss, with no id and no accumulated amount.
    /// </summary>
    public class DamagedObjectAccountingInfo
    {
        public string? DamageObjectTitle { get; set; }
        public decimal AssessedLoss { get; set; }
        public decimal RemainingLoss { get; set; }
    }

    /// <summary>
    /// One value of CategoryAccountingList, with the same three loss figures as its damage
    /// assessment.
    /// </summary>
    public class CategoryLossInfo
    {
        public decimal AssessedLoss { get; set; }
        public decimal AccumulatedLoss { get; set; }
        public decimal RemainingLoss { get; set; }
    }
}
