using Fenrerix.Models.CaseCards;

namespace Fenrerix.Models;

/// <summary>
/// Datasæt til der oprettes en sag via UI.
/// </summary>
public class CaseFileInitialModel
{
    /// <summary>
    /// Both cards are nullable, so either may be left unset.
    /// </summary>
    public LossEventCaseCardModel? LossEventCaseCard { get; set; }
    public LeadInsuranceCaseCardModel? LeadInsuranceCaseCard { get; set; }
}
