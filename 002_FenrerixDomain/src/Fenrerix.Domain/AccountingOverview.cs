/*
 * Aggregates loss, deductible and reimbursement figures per damage type, plus category losses per
 * damage assessment and damaged objects that have no assessment. Each AddTo method creates a
 * zeroed DamageTypeAccounting the first time a damage type is seen, then adds the amount to one
 * stored field. The top-level totals sum over all entries on every read. At both levels,
 * deductibles are derived as loss minus reimbursement rather than stored.
 */
using System.Collections.Generic;
using System.Linq;
using Fenrerix.Domain.CaseCards;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;
public class AccountingOverview
{
    public decimal AssessedLoss => DamageTypeAccountingDict.Values.Select(x => x.AssessedLoss).Sum();
    public decimal AssessedReimbursement => DamageTypeAccountingDict.Values.Select(x => x.AssessedReimbursement).Sum();
    /// <summary>
    /// Assessed loss 1000 with assessed deductible 200 gives a reimbursement of 1000 − 200 = 800,
    /// and this returns 1000 − 800 = 200.
    /// </summary>
    public decimal AssessedDeductible => AssessedLoss - AssessedReimbursement;
    /// <summary>
    /// Each entry's accumulated loss is its accumulated deductible plus its accumulated
    /// reimbursement.
    /// </summary>
    public decimal ReimbursedLoss => DamageTypeAccountingDict.Values.Select(x => x.AccumulatedLoss).Sum();
    public decimal ReimbursedPaidOut => DamageTypeAccountingDict.Values.Select(x => x.AccumulatedReimbursement).Sum();
    public decimal ReimbursedDeductible => ReimbursedLoss - ReimbursedPaidOut;

    public Dictionary<DamageType, DamageTypeAccounting> DamageTypeAccountingDict { get; set; } = new();
    public Dictionary<DamageAssessmentCaseCard, Dictionary<string,CategoryLoss>> DamageAssessmentAccountingDict { get; set; } = new ();

    public List<DamagedObjectCaseCard> DamagedObjectWithoutAssessmentList { get; set; } = [];

    public class DamageTypeAccounting
    {
        public decimal AssessedLoss { get; set; }
        /// <summary>
        /// 150 accumulated deductible plus 600 reimbursed gives 750; against an assessed loss of
        /// 1000, RemainingLoss is then 250.
        /// </summary>
        public decimal AccumulatedLoss => AccumulatedDeductible + AccumulatedReimbursement;
        public decimal RemainingLoss => AssessedLoss - AccumulatedLoss;
        
        public decimal AssessedDeductible { get; set; }
        public decimal AccumulatedDeductible { get; set; }
        public decimal RemainingDeductible => AssessedDeductible - AccumulatedDeductible;

        public decimal AssessedReimbursement => AssessedLoss - AssessedDeductible;
        public decimal AccumulatedReimbursement { get; set; }
        /// <summary>
        /// Unlike the other Remaining values this one is stored, not derived, and changes only
        /// through AddToRemainingReimbursement.
        /// </summary>
        public decimal RemainingReimbursement { get; set; }

    }  
    
    public class CategoryLoss
    {
        public decimal AssessedLoss { get; set; }
        public decimal AccumulatedLoss { get; set; }
        public decimal RemainingLoss => AssessedLoss - AccumulatedLoss;
    }
    
    public void AddToAssessedLoss(DamageType damageType, decimal amount)
    {
        GetDamageTypeAccounting(damageType).AssessedLoss += amount;
    }
    public void AddToAssessedDeductible(DamageType damageType, decimal amount)
    {
        GetDamageTypeAccounting(damageType).AssessedDeductible += amount;
    }

    public void AddToAccumulatedDeductible(DamageType damageType, decimal amount)
    {
        GetDamageTypeAccounting(damageType).AccumulatedDeductible  += amount;
    }
            
    public void AddToAssessedReimbursed(DamageType damageType, decimal amount)
    {
        // Adds to AccumulatedReimbursement. Assessed reimbursement itself is always derived from
        // loss minus deductible.
        GetDamageTypeAccounting(damageType).AccumulatedReimbursement  += amount;
    }    
            
    public void AddToRemainingReimbursement(DamageType damageType, decimal amount)
    {
        GetDamageTypeAccounting(damageType).RemainingReimbursement  += amount;
    }

    private DamageTypeAccounting GetDamageTypeAccounting(DamageType damageType)
    {
        // On a miss, the method adds a zeroed entry and calls itself once; the second lookup then
        // succeeds.
        if (DamageTypeAccountingDict.TryGetValue(damageType, out var accounting)) return accounting;
        
        DamageTypeAccountingDict.Add(damageType, new DamageTypeAccounting());
        return GetDamageTypeAccounting(damageType);
    }

}
