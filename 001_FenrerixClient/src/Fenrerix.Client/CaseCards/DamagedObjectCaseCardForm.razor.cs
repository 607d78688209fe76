/*
 * Sets up the form for a damaged object case card. On initialization it loads the damage types
 * that apply to the case file's loss event type, finds any damage assessment case card linked to
 * this card, and builds a lookup from damage type to initial expected damage assessment. When the
 * damage type changes, UpdateTitleAndExpectedDamage refreshes the title and prefills the expected
 * damage from that lookup, so the lookup must be filled before that runs.
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.CaseCards;

public partial class DamagedObjectCaseCardForm : CaseCardForm<DamagedObjectCaseCardModel>
{
    [Inject]
    private ILossEventTypeDamageTypeService LossEventTypeDamageTypeService {get; set;}

    private IList<DamageType> _relevantDamageTypes = null!;

    private Dictionary<DamageType, decimal?> _initialExpectedDamageAssessmentPerLossEventTypeDamageType = new();
    private bool _hasCompletedDamageAssessment;
    private DamageAssessmentCaseCardModel? _damageAssessment;

    protected override async Task OnInitializedAsync()
    {
        _relevantDamageTypes = await LossEventTypeDamageTypeService.GetLossEventTypeDamageTypes(CaseFile.LossEventType, false);
        _damageAssessment = CaseFile.DamageAssessmentCaseCards.FirstOrDefault(x => x.DamagedObjectCaseCardId == Model.CaseCardId);
        _hasCompletedDamageAssessment = _damageAssessment?.IsCompleted ?? false;

        var data = await LossEventTypeDamageTypeService.GetAll(CaseFile.LossEventType);
        // ToDictionary throws if the service returns the same damage type twice; null values are
        // kept and can be copied into the model.
        _initialExpectedDamageAssessmentPerLossEventTypeDamageType = data.ToDictionary(x => x.DamageType, x => x.InitialExpectedDamageAssessment);
        await base.OnInitializedAsync();
    }

    private void UpdateTitleAndExpectedDamage()
    {
        UpdateTitle();
        UpdateExpectedDamage();
    }

    private void UpdateExpectedDamage()
    {
        // Only new cards are prefilled, so editing an existing card never overwrites its expected
        // damage.
        if (EditMode != FormMode.AddNew)
        {
            return;
        }
        
        // A damage type missing from the lookup leaves the model's current value as it is.
        if (_initialExpectedDamageAssessmentPerLossEventTypeDamageType.TryGetValue(Model.DamageType, out var expectedDamageAssessment))
        {
            Model.ExpectedDamageAssessment = expectedDamageAssessment;
        }
    }

    private void UpdateTitle()
    {
        // New cards always get the damage type's display name as title; existing cards get it only
        // when their title is blank, so typed titles survive.
        if (EditMode == FormMode.AddNew || (Model != null && Model.Title.IsNullOrWhiteSpace()))
        {
            if (Model != null)
            {
                Model.Title = Model.DamageType.GetDisplayName();
            }
        }
    }
}
