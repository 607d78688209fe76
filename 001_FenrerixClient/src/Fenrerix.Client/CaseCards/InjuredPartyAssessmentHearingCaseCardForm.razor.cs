/*
 * Provides the form for creating or editing an assessment hearing case card: a select for the
 * damage assessment and a textarea for the caseworker's comment. OnInitializedAsync prepares the
 * select's options and, when a new card is being created, configures the surrounding EditModal's
 * footer text and preview callback. In that mode the options are the completed damage assessments
 * that no existing hearing references. When editing, the select is read-only, and its list only
 * needs to hold the currently selected assessment. ShowPreview asks the letter service for a
 * preview id and opens it in a new browser tab through JavaScript interop.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.CaseCards
{
    public class InjuredPartyAssessmentHearingCaseCardForm : CaseCardForm<InjuredPartyAssessmentHearingCaseCardModel>
    {
        /// <summary>
        /// Supplied by the enclosing modal. In AddNew mode the code assumes it is present.
        /// </summary>
        [CascadingParameter]
        public EditModal<InjuredPartyAssessmentHearingCaseCardModel, InjuredPartyAssessmentHearingCaseCardForm>? EditModal { get; set; }

        [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
        [Inject] private ILetterService LetterService { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column gap-3");

            // Options are filtered DamageAssessmentCaseCardModel items. They are keyed by
            // CaseCardId and labelled by Title through ItemTemplate.
            builder.OpenComponent<SytenexInputSelect<DamageAssessmentCaseCardModel, Guid?>>(2);
            builder.AddComponentParameter(3, "class", "col-5");
            builder.AddComponentParameter(4, "ValueSelector", new Func<DamageAssessmentCaseCardModel, Guid?>(x => x.CaseCardId));
            builder.AddComponentParameter(5, "Label", "Skadesopgørelse");
            builder.AddComponentParameter(6, "AllOptions", (IEnumerable<DamageAssessmentCaseCardModel>)_unapprovedDamageAssessments);
            builder.AddComponentParameter(7, "Placeholder", "Vælg skadesopgørelse");
            // The damage assessment can only be chosen while a new card is being created.
            builder.AddComponentParameter(8, "IsReadOnly", EditMode != FormMode.AddNew);
            builder.AddComponentParameter(9, "Value", Model!.DamageAssessmentCaseCardId);
            builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => { Model!.DamageAssessmentCaseCardId = value; }));
            builder.AddComponentParameter(11, "ValueExpression", (Expression<Func<Guid?>>)(() => Model!.DamageAssessmentCaseCardId));
            builder.AddAttribute(12, "ItemTemplate", (RenderFragment<DamageAssessmentCaseCardModel>)(item => itemBuilder => itemBuilder.AddContent(13, item.Title)));
            builder.CloseComponent();
            builder.AddMarkupContent(14, "\r\n");

            builder.OpenComponent<SytenexInputTextArea>(15);
            builder.AddComponentParameter(16, "Label", "Sagsbehandlers kommentar");
            builder.AddComponentParameter(17, "Value", Model!.Comment);
            builder.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { Model!.Comment = value; }));
            builder.AddComponentParameter(19, "ValueExpression", (Expression<Func<string>>)(() => Model!.Comment));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// The options list has to be filled before the first render, because the select reads
        /// _unapprovedDamageAssessments during BuildRenderTree.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            if (EditMode == FormMode.AddNew)
            {
                EditModal!.FooterText = "Når partshøringen oprettes, vil et brev til skadelidte blive gemt under \"Breve\".";
                EditModal.ShowPreview = new EventCallback(this, ShowPreview);
                // RefreshState is called after setting the footer and preview so the modal shows
                // the new values.
                EditModal.RefreshState();

                // Collects the assessment ids already referenced by any hearing card. Hearings
                // with no assessment are skipped.
                List<Guid?> coveredDamageAssessmentCaseCardIds = CaseFile!.InjuredPartyAssessmentHearingCaseCards
                    .Where(x => x.DamageAssessmentCaseCardId.HasValue)
                    .Select(x => x.DamageAssessmentCaseCardId).ToList();

                List<DamageAssessmentCaseCardModel> completedDamageAssessments = CaseFile.DamageAssessmentCaseCards
                    .Where(x => x.IsCompleted == true).ToList();

                // Example: completed assessments A, B and C, with an existing hearing on B, leave
                // A and C as options. Assessments that are not completed never appear.
                _unapprovedDamageAssessments = completedDamageAssessments.Where(x => !coveredDamageAssessmentCaseCardIds.Contains(x.CaseCardId)).ToList();
            }
            // Ensure the selected DamageAssessment is present in the list to enable correct rendering of the current selected value.
            else
            {
                // SingleOrDefault throws if two assessments share the selected id. A null CaseFile
                // or no match gives null, and then nothing is added.
                DamageAssessmentCaseCardModel? coveredDamageAssessment = CaseFile?.DamageAssessmentCaseCards.SingleOrDefault(x => x.CaseCardId == Model?.DamageAssessmentCaseCardId);
                // Because the field starts empty in edit mode, this normally leaves exactly the
                // selected assessment as the only option.
                if (coveredDamageAssessment != null && !_unapprovedDamageAssessments.Contains(coveredDamageAssessment))
                {
                    _unapprovedDamageAssessments.Add(coveredDamageAssessment);
                }
            }

            await base.OnInitializedAsync();
        }

        /// <summary>
        /// Sends the unsaved model to the letter service, which returns a preview id. That id is
        /// put into the preview URL handed to the JS function OpenFileInNewTab.
        /// </summary>
        private async Task ShowPreview()
        {
            var previewId = await LetterService.GetInjuredPartyAssessmentHearingPreview(CaseFile!.CaseFileId, Model!);

            var url = $"api/letters/preview/{previewId}/true";
            await JSRuntime.InvokeVoidAsync("OpenFileInNewTab", url);
        }

        /// <summary>
        /// Starts empty and is filled only by OnInitializedAsync.
        /// </summary>
        private List<DamageAssessmentCaseCardModel> _unapprovedDamageAssessments = new();
    }
}
