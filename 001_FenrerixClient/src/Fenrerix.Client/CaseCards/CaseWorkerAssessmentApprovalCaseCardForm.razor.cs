/*
 * Sets up the modal form for a caseworker assessment approval. On start it sets the modal's footer
 * text by form mode, hooks up the modal's preview action, and builds the list of completed damage
 * assessments that no existing approval in the case file references. When an existing approval is
 * edited, its own linked assessment is put back in that list so it stays selectable. Previewing
 * validates the form, asks the letter service for a preview id and opens the preview URL in a new
 * browser tab through JavaScript.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.CaseCards;

public partial class CaseWorkerAssessmentApprovalCaseCardForm
{
    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;

    [Inject] private ILetterService LetterService { get; set; } = null!;

    [Inject]
    private ICaseCardCrudApi<CaseWorkerAssessmentApprovalCaseCardModel> _caseWorkerAssessmentApprovalCrudApi { get; set; } = null!;

    [Inject]
    private ICaseCardCrudApi<DamageAssessmentCaseCardModel>
        _damageAssessmentsCaseCardCrudApi { get; set; } = null!;
    
    [CascadingParameter]
    public EditModal<CaseWorkerAssessmentApprovalCaseCardModel, CaseWorkerAssessmentApprovalCaseCardForm> EditModal { get; set; } = null!;

    private IList<DamageAssessmentCaseCardModel> _unapprovedDamageAssessments = null!;

    protected override async Task OnInitializedAsync()
    {
        if (EditMode == FormMode.AddNew)
        {
            EditModal.FooterText = "Når godkendelsen oprettes, vil et brev til skadelidte blive gemt under \"Breve\".";                                            
        }
        else
        {
            EditModal.FooterText = "Når godkendelsen redigeres, vil et nyt brev til skadelidte blive gemt under \"Breve\".";                                            
        }
        // The footer and callback are set before the awaits below, so they are in place while the
        // card lists load.
        EditModal.ShowPreview = EventCallback.Factory.Create(this, ShowPreview);
        EditModal.RefreshState();
        
        // This holds the assessment ids linked to any approval in this case file, including the
        // approval being edited.
        var coveredDamageAssessmentCaseCardIds = (await _caseWorkerAssessmentApprovalCrudApi.GetAllAsync(CaseFile.CaseFileId))
            .Where(x => x.DamageAssessmentCaseCardId.HasValue)
            .Select(x => x.DamageAssessmentCaseCardId)
            .ToList();
    
        var allDamageAssessmentCards = (await _damageAssessmentsCaseCardCrudApi.GetAllAsync(CaseFile.CaseFileId))
            .Where(x => x.IsCompleted == true);
        
        _unapprovedDamageAssessments =
            allDamageAssessmentCards.Where(x => !coveredDamageAssessmentCaseCardIds.Contains(x.CaseCardId)).ToList();

        // When editing, the approval's own assessment id is in the covered list and was filtered
        // out above, so it is added back. SingleOrDefault throws if two completed cards share the
        // id.
        var assessment = allDamageAssessmentCards.SingleOrDefault(x => x.CaseCardId == Model.DamageAssessmentCaseCardId);
        if (assessment != null && !_unapprovedDamageAssessments.Contains(assessment))
        {
            _unapprovedDamageAssessments.Add(assessment);
        }

        await base.OnInitializedAsync();
    }

    private async Task ShowPreview()
    {
        // No preview request is made when validation fails.
        if (EditModal.Context.Validate())
        {
            var id = await LetterService.GetCaseworkerAssessmentApprovalPreview(CaseFile.CaseFileId, Model);
            var url = $"api/letters/preview/{id}/true";
            await JSRuntime.InvokeVoidAsync("OpenFileInNewTab", url);
        }
    }
}
