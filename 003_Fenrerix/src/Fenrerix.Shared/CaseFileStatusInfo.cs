using Fenrerix.Domain.Core;

namespace Fenrerix.Shared;

/// <summary>The status of a case file, per damage type.</summary>
public class CaseFileStatusInfo
{
    public IEnumerable<CaseFileDamageTypeStatusInfo> DamageTypeStatus { get; set; } = [];
}

/// <summary>The status of one damage type in a case file: its deductible rule, what is awarded and what is paid out so far,
/// and whether payouts may be made.</summary>
public class CaseFileDamageTypeStatusInfo
{
    public DamageType DamageType { get; set; }
    public DeductibleRule DeductibleRule { get; set; }
    public LossReimbursement? Awarded { get; set; }
    public LossReimbursement? Accumulated { get; set; }
    public bool AllDamageAssessmentsForDamageTypeAreApproved { get; set; }
    public bool IsSupervisorApproved { get; set; }
    public bool LossEventIsUndeclared { get; set; }
}
