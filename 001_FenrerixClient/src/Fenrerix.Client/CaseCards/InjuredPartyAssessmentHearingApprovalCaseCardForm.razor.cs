/*
 * Records whether an injured party agrees with a damage assessment, linked to a chosen hearing
 * case card. On initialization it loads the case file's hearing cards, existing approval cards and
 * damage assessments, and offers only hearings not yet referenced by an approval, plus the current
 * hearing when editing. Choosing a hearing runs IsDamageAssessmentCompleted, which finds that
 * hearing's damage assessment and stores its completion flag. That flag decides whether the status
 * choice is editable, whether a draft warning shows and, when adding, whether the cascaded modal's
 * submit button is disabled.
 */
namespace Fenrerix.Client.CaseCards
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Fenrerix.Client.Shared;
    using Fenrerix.Models.CaseCards;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;

    public class InjuredPartyAssessmentHearingApprovalCaseCardForm : CaseCardForm<InjuredPartyAssessmentHearingApprovalCaseCardModel>
    {
        /// <summary>
        /// Typed as IList so OnInitializedAsync can append the hearing already linked to an edited
        /// approval after filtering.
        /// </summary>
        private IList<InjuredPartyAssessmentHearingCaseCardModel> _injuredPartyAssessmentHearingOptions = new List<InjuredPartyAssessmentHearingCaseCardModel>();
        private List<InjuredPartyAssessmentHearingCaseCardModel> _hearingCards = new();
        private List<InjuredPartyAssessmentHearingApprovalCaseCardModel> _hearingApprovalCards = new();

        private List<DamageAssessmentCaseCardModel> _damageAssessments = new();
        /// <summary>
        /// Null when no hearing is selected or no matching damage assessment is found; only an
        /// explicit false triggers the draft warning below.
        /// </summary>
        private bool? _damageAssessmentCompleted;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column gap-3");

            builder.OpenComponent<SytenexInputSelect<InjuredPartyAssessmentHearingCaseCardModel, Guid?>>(2);
            builder.AddComponentParameter(3, "class", "col-6");
            builder.AddComponentParameter(4, "ValueSelector", new Func<InjuredPartyAssessmentHearingCaseCardModel, Guid?>(x => x.CaseCardId));
            builder.AddComponentParameter(5, "Label", "Partshøring");
            builder.AddComponentParameter(6, "AllOptions", (IEnumerable<InjuredPartyAssessmentHearingCaseCardModel>)_injuredPartyAssessmentHearingOptions);
            builder.AddComponentParameter(7, "Placeholder", "Vælg partshøring");
            // The hearing can be chosen only while adding; an existing approval keeps its hearing.
            builder.AddComponentParameter(8, "IsReadOnly", EditMode != FormMode.AddNew);
            // Every selection change recomputes the completion flag, so the status and warning
            // follow the chosen hearing.
            builder.AddComponentParameter(9, "OnChange", EventCallback.Factory.Create(this, new Action(IsDamageAssessmentCompleted)));
            builder.AddComponentParameter(10, "Value", Model.InjuredPartyAssessmentHearingCaseCardId);
            builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => { Model.InjuredPartyAssessmentHearingCaseCardId = value; }));
            builder.AddComponentParameter(12, "ValueExpression", (Expression<Func<Guid?>>)(() => Model.InjuredPartyAssessmentHearingCaseCardId));
            builder.AddAttribute(13, "ItemTemplate", (RenderFragment<InjuredPartyAssessmentHearingCaseCardModel>)(context => itemBuilder => itemBuilder.AddContent(14, context.Title)));
            builder.CloseComponent();
            builder.AddMarkupContent(15, "\r\n    ");

            builder.OpenComponent<SytenexInputRadioGroup<bool?>>(16);
            builder.AddComponentParameter(17, "class", "col-4");
            builder.AddComponentParameter(18, "Values", (IList<bool?>)new List<bool?> { true, false });
            builder.AddComponentParameter(19, "DisplayNameSelector", new Func<bool?, string>(x => x.HasValue ? (x.Value ? "Enig i skadesopgørelse" : "Uenig i skadesopgørelse") : ""));
            builder.AddComponentParameter(20, "Label", "Status");
            // GetValueOrDefault turns null into false, so the status stays locked until a
            // completed assessment is known.
            builder.AddComponentParameter(21, "IsReadOnly", !_damageAssessmentCompleted.GetValueOrDefault());
            builder.AddComponentParameter(22, "Value", Model.IsApproved);
            builder.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<bool?>(this, value => { Model.IsApproved = value; }));
            builder.AddComponentParameter(24, "ValueExpression", (Expression<Func<bool?>>)(() => Model.IsApproved));
            builder.CloseComponent();

            // Compares with false rather than negating, so nothing is shown while the flag is
            // still null.
            if (_damageAssessmentCompleted == false)
            {
                builder.AddMarkupContent(25, "<div class=\"gray-band bg-warning\"><div class=\"row small py-1\"><p class=\"col-12 px-2 my-2\"><i class=\"fa-regular fa-warning\"></i>\r\n                    <b>Skadesopgørelsen er i kladdetilstand, og kan derfor ikke godkendes.</b></p></div></div>");
            }

            builder.OpenComponent<SytenexInputTextArea>(26);
            builder.AddComponentParameter(27, "Label", "Skadelidtes kommentar");
            builder.AddComponentParameter(28, "Value", Model.Comment);
            builder.AddComponentParameter(29, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { Model.Comment = value; }));
            builder.AddComponentParameter(30, "ValueExpression", (Expression<Func<string>>)(() => Model.Comment));
            builder.CloseComponent();

            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            if(CaseFile is not null)
            {
                // Without a case file these lists stay empty, leaving no hearing options.
                _hearingCards = (await HearingApiClient.GetAllAsync(CaseFile.CaseFileId)).ToList();
                _hearingApprovalCards = (await HearingApprovalApiClient.GetAllAsync(CaseFile.CaseFileId)).ToList();
                _damageAssessments = (await DamageAssessmentApiClient.GetAllAsync(CaseFile.CaseFileId)).ToList();
            }

            // Keeps hearings no approval points to; e.g. hearings A, B, C with one approval
            // referencing B give options A and C.
            _injuredPartyAssessmentHearingOptions = _hearingCards
                .Where(
                    x => _hearingApprovalCards.All(
                        y => x.CaseCardId != y.InjuredPartyAssessmentHearingCaseCardId))
                .ToList();

            // When editing, this approval's own hearing was removed by the filter above because
            // this approval references it, so it is added back to let the select show it. Single
            // throws if that hearing is missing from the loaded list or appears twice.
            if (EditMode != FormMode.AddNew && Model?.InjuredPartyAssessmentHearingCaseCardId.HasValue == true)
            {
                _injuredPartyAssessmentHearingOptions.Add(_hearingCards.Single(x => x.CaseCardId == Model.InjuredPartyAssessmentHearingCaseCardId));
            }

            // Sets the flag from the model's initial hearing before the first render.
            IsDamageAssessmentCompleted();

            await base.OnInitializedAsync();
        }

        /// <summary>
        /// Supplied by the surrounding modal; IsDamageAssessmentCompleted writes to it when adding,
        /// so it must be present in that mode.
        /// </summary>
        [CascadingParameter]
        public EditModal<InjuredPartyAssessmentHearingApprovalCaseCardModel, InjuredPartyAssessmentHearingApprovalCaseCardForm> EditModal { get; set; }

        private void IsDamageAssessmentCompleted()
        {
            var hearingCard = _hearingCards.FirstOrDefault(x => x.CaseCardId == Model?.InjuredPartyAssessmentHearingCaseCardId);
            // A missing hearing or assessment leaves the flag null.
            _damageAssessmentCompleted = _damageAssessments.FirstOrDefault(x => x.CaseCardId == hearingCard?.DamageAssessmentCaseCardId)?.IsCompleted;

            if(EditMode == FormMode.AddNew)
            {
                // Negating a nullable bool keeps null, so the mapping is true → enabled, false →
                // disabled and null → disabled through the ?? fallback.
                EditModal.DisableSubmit = !_damageAssessmentCompleted ?? true;
                // Asks the modal to refresh so the changed submit state is shown.
                EditModal.RefreshState();
            }
        }

        /// <summary>
        /// Loads the case file's existing approvals, which are used to remove hearings that already
        /// have one.
        /// </summary>
        [Inject]
        private ICaseCardCrudApi<InjuredPartyAssessmentHearingApprovalCaseCardModel> HearingApprovalApiClient { get; set; }
        [Inject]
        private ICaseCardCrudApi<InjuredPartyAssessmentHearingCaseCardModel> HearingApiClient { get; set; }
        [Inject]
        private ICaseCardCrudApi<DamageAssessmentCaseCardModel> DamageAssessmentApiClient { get; set; }
    }
}
