using Fenrerix.Models.CaseCards;

namespace Fenrerix.Shared;

/// <summary>A claim filed through the wizard: the case cards a new case file starts with.</summary>
public class CaseFileWizardModel
{
    public LossEventCaseCardModel? LossEventCaseCard { get; set; }
    public LeadInsuranceCaseCardModel? LeadInsuranceCaseCard { get; set; }
    public InjuredPartyCaseCardModel? InjuredPartyCaseCard { get; set; }
    public DamageLocationCaseCardModel? DamageLocationCaseCard { get; set; }

    /// <summary>Their CaseCardIds are made by the client and key the temporary attachments uploaded while filing.</summary>
    public IList<DamagedObjectCaseCardModel> DamagedObjectCaseCards { get; set; } = [];
}
