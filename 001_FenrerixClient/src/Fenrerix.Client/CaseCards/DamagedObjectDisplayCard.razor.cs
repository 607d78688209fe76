/*
 * Shows a damaged object case card with a delete action. Delete is disabled, with Danish prompt
 * text to match, when any damage assessment case card in the same case file points at this card.
 * ConvertEnum turns a damage type into its display name.
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Commands;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.CaseCards;

public partial class DamagedObjectDisplayCard : CaseCardComponent<DamagedObjectCaseCardModel>
{
    [Inject]
    private ICaseCardCrudApi<DamagedObjectCaseCardModel> CaseCardCrudApi {get; set;}

    public DelegateCommand EditCommand = new();
    private bool _disableDelete;
    private string _deleteText;
    private DamageAssessmentCaseCardModel? _damageAssessment;
    private bool _hasCompletedDamageAssessment;

    protected override async Task OnInitializedAsync()
    {
        // Base initialization runs before CaseFile and CaseCard are read below.
        await base.OnInitializedAsync();
        _damageAssessment = CaseFile.DamageAssessmentCaseCards.FirstOrDefault(x => x.DamagedObjectCaseCardId == CaseCard.CaseCardId);
        _hasCompletedDamageAssessment = _damageAssessment?.IsCompleted ?? false;
        _disableDelete = false;
        _deleteText = "Vil du slette skaden?";

        // A linked assessment blocks deletion whether or not it is completed.
        if (CaseFile.DamageAssessmentCaseCards.Any(x => x.DamagedObjectCaseCardId == CaseCard.CaseCardId))
        {
            _disableDelete = true; 
            _deleteText = "Skaden kan ikke slettes, da der findes en skadesopgørelse for den.";
        }
    }

    private string ConvertEnum(DamageType damageType)
    {
        var enumDescriptors = EnumHelper.GetEnumDescriptors<DamageType>();

        // Linear scan over all descriptors; returns the first match, or an empty string if none
        // matches.
        foreach (var enumDescriptor in enumDescriptors)
        {
            if (enumDescriptor.Value == damageType)
            {
                return enumDescriptor.DisplayName;
            }
        }

        return "";
    }

    private async Task Delete(DamagedObjectCaseCardModel model)
    {
        // Deletes by the case file id and the id of this card.
        await CaseCardCrudApi.DeleteAsync(CaseFile.CaseFileId, CaseCard.CaseCardId);
    }
}
