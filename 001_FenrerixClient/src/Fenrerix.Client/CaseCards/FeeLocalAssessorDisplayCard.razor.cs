/*
 * Shows a read-only card for a local assessor's fee request, with links to its damage assessment,
 * and offers edit and delete controls to caseworkers. OnInitializedAsync checks once whether a fee
 * approval card in the case file refers to this request. That result decides whether attachments
 * are locked, whether the edit and delete controls appear, and which delete warning is shown.
 * OnParametersSetAsync then loads the linked damage assessment card and the assessor's user info,
 * which BuildRenderTree reads. Delete sends the removal through the injected CRUD API.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Shared;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.CaseCards
{
    /// <summary>
    /// Display counterpart to the fee request form; CaseCard and CaseFile come from the base
    /// component and must be set before the lifecycle methods run.
    /// </summary>
    public class FeeLocalAssessorDisplayCard : CaseCardComponent<FeeLocalAssessorCaseCardModel>
    {
        [Inject] private IUserService UserService { get; set; }

        /// <summary>
        /// Typed to this card model so Delete can address this request by case file and card id.
        /// </summary>
        [Inject] private ICaseCardCrudApi<FeeLocalAssessorCaseCardModel> CaseCardCrudApi { get; set; }

        /// <summary>
        /// One command instance is shared by the delete component and the edit button, so both act
        /// on the same edit dialog.
        /// </summary>
        public DelegateCommand EditCommand { get; } = new DelegateCommand();

        private InsuranceCompanyInfo _insuranceCompany;
        private UserInfo _localAssessor;
        private DamageAssessmentCaseCardModel _damageAssessmentCaseCard;
        /// <summary>
        /// True only when a linked approval exists and its IsApproved is true; locks attachments
        /// and hides the edit and delete controls.
        /// </summary>
        private bool _feeApprovalExistsAndIsApproved;
        /// <summary>
        /// True when any linked approval exists, approved or not; used to disable deletion and to
        /// choose the warning text.
        /// </summary>
        private bool _feeApprovalExists;
        private string _deleteText;

        /// <summary>
        /// The integer sequence numbers identify each node for Blazor's diffing, so they must stay
        /// unique and fixed when markup is added or moved.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<DisplayCard>(0);
            __builder.AddComponentParameter(1, "CaseCard", (CaseCardModel)CaseCard);
            // Attachments become read-only as soon as the request is approved, even while the case
            // is open.
            __builder.AddComponentParameter(2, "DisableAttachmentModification", _feeApprovalExistsAndIsApproved);
            __builder.AddComponentParameter(3, "EnableAttachmentModificationAfterCaseClosed", true);
            __builder.AddAttribute(4, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.OpenElement(5, "div");
                __builder2.AddAttribute(6, "class", "d-flex flex-column gap-2");
                __builder2.OpenElement(7, "div");
                __builder2.AddAttribute(8, "class", "row");
                __builder2.OpenComponent<SytenexDisplayField>(9);
                __builder2.AddComponentParameter(10, "class", "col-4");
                __builder2.AddComponentParameter(11, "Label", "Taksator");
                __builder2.AddAttribute(12, "ChildContent", (RenderFragment)((__builder3) =>
                {
                    // Null-conditional because Blazor can render while OnParametersSetAsync is
                    // still awaiting the user lookup, leaving this field null.
                    __builder3.AddContent(13, _localAssessor?.Name);
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(14, "\r\n            ");
                __builder2.OpenComponent<SytenexDisplayField>(15);
                __builder2.AddComponentParameter(16, "class", "col-8");
                __builder2.AddComponentParameter(17, "Label", "Skadesopgørelse");
                __builder2.AddAttribute(18, "ChildContent", (RenderFragment)((__builder3) =>
                {
                    __builder3.OpenElement(19, "a");
                    // For case file number 1234 this gives "/sager/1234/taksation/" followed by
                    // the damage assessment card's Guid.
                    __builder3.AddAttribute(20, "href", "/sager/" + CaseFile.CaseFileNumber + "/taksation/" + CaseCard.DamageAssessmentCaseCardId.ToString());
                    __builder3.AddContent(21, _damageAssessmentCaseCard?.Title);
                    __builder3.CloseElement();
                }));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(22, "\r\n        ");
                __builder2.OpenElement(23, "div");
                __builder2.AddAttribute(24, "class", "row");
                __builder2.OpenComponent<SytenexDisplayField>(25);
                __builder2.AddComponentParameter(26, "class", "col-4");
                __builder2.AddComponentParameter(27, "Label", "Dato for taksation");
                __builder2.AddAttribute(28, "ChildContent", (RenderFragment)((__builder3) =>
                {
                    // Requires AssessmentDate to have a value, since Value on a null nullable
                    // throws.
                    __builder3.AddContent(29, CaseCard.AssessmentDate.Value.ToSytenexDate());
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(30, "\r\n            ");
                __builder2.OpenComponent<SytenexDisplayField>(31);
                __builder2.AddComponentParameter(32, "class", "col-4");
                __builder2.AddComponentParameter(33, "Label", "Antal timer taksator har brugt");
                __builder2.AddAttribute(34, "ChildContent", (RenderFragment)((__builder3) =>
                {
                    __builder3.AddContent(35, CaseCard.HoursSpent);
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(36, "\r\n            ");
                __builder2.OpenComponent<SytenexDisplayField>(37);
                __builder2.AddComponentParameter(38, "class", "col-4");
                __builder2.AddComponentParameter(39, "Label", "Antal kilometer taksator har kørt");
                __builder2.AddAttribute(40, "ChildContent", (RenderFragment)((__builder3) =>
                {
                    __builder3.AddContent(41, CaseCard.KilometersDriven);
                }));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(42, "\r\n        ");
                __builder2.OpenElement(43, "div");
                __builder2.AddAttribute(44, "class", "row");
                __builder2.OpenComponent<SytenexDisplayField>(45);
                __builder2.AddComponentParameter(46, "class", "col-4");
                __builder2.AddComponentParameter(47, "Label", "Udlæg, samlet (upload dokumentation)");
                __builder2.AddAttribute(48, "ChildContent", (RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<SytenexDecimal>(49);
                    // A missing Expenses value is shown as 0, so the field reads "0 kr." instead
                    // of being blank.
                    __builder3.AddComponentParameter(50, "Decimal", (decimal)CaseCard.Expenses.GetValueOrDefault());
                    __builder3.CloseComponent();
                    __builder3.AddContent(51, " kr.");
                }));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(52, "\r\n        ");
                __builder2.OpenComponent<SytenexDisplayField>(53);
                __builder2.AddComponentParameter(54, "Label", "Kommentar");
                __builder2.AddComponentParameter(55, "class", "col-6");
                __builder2.AddAttribute(56, "ChildContent", (RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<SytenexLineDelimitedText>(57);
                    __builder3.AddComponentParameter(58, "Value", (string)CaseCard.Comment);
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();

                // Edit and delete controls are offered only on the current version of the card and
                // only while no approval has been granted; an unapproved but existing approval
                // still leaves editing possible.
                if (!IsHistoricCard && !_feeApprovalExistsAndIsApproved)
                {
                    __builder2.OpenComponent<Fenrerix.Client.Shared.CaseFile.CaseFileAuthorizeView>(59);
                    // Restricts the controls below to users holding the Caseworker role on this
                    // case file.
                    __builder2.AddComponentParameter(60, "CaseFileRoles", (CaseFileRole?) CaseFileRole.Caseworker);
                    __builder2.AddAttribute(61, "ChildContent", (RenderFragment)((__builder3) =>
                    {
                        __builder3.OpenElement(62, "div");
                        __builder3.AddAttribute(63, "class", "d-flex justify-content-end");
                        __builder3.OpenComponent<SytenexDeleteCaseCardCommand<FeeLocalAssessorCaseCardModel, FeeLocalAssessorCaseCardForm>>(64);
                        __builder3.AddComponentParameter(65, "Command", EditCommand);
                        __builder3.AddComponentParameter(66, "CaseCardId", (System.Guid?)CaseCard.CaseCardId);
                        __builder3.AddComponentParameter(67, "DialogTitle", "Redigér godtgørelsesanmodning");
                        // Wires the dialog's delete action to Delete below, with this component as
                        // the event target so it re-renders afterwards.
                        __builder3.AddComponentParameter(68, "Delete", EventCallback.Factory.Create<FeeLocalAssessorCaseCardModel>(this, Delete));
                        __builder3.AddComponentParameter(69, "DeleteButtonText", "Slet godtgørelsesanmodning");
                        __builder3.AddComponentParameter(70, "DeleteWarningText", _deleteText);
                        // Deletion is blocked whenever any approval is linked, whatever its
                        // outcome, and _deleteText then explains why.
                        __builder3.AddComponentParameter(71, "DisableDelete", _feeApprovalExists);
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(72, "\r\n                    ");
                        __builder3.OpenComponent<SytenexCommandButton>(73);
                        __builder3.AddComponentParameter(74, "class", "btn btn-primary");
                        __builder3.AddComponentParameter(75, "Command", (ICommand)EditCommand);
                        __builder3.AddAttribute(76, "ChildContent", (RenderFragment)((__builder4) =>
                        {
                            __builder4.AddMarkupContent(77, "<i class=\"fa-duotone fa-pencil\"></i>\r\n                        ");
                            __builder4.AddMarkupContent(78, "<span>Redigér</span>");
                        }));
                        __builder3.CloseComponent();
                        __builder3.CloseElement();
                    }));
                    __builder2.CloseComponent();
                }

                __builder2.CloseElement();
            }));
            __builder.CloseComponent();
        }

        /// <summary>
        /// Runs once per component instance, so the approval flags are not recomputed if CaseFile
        /// or CaseCard parameters later change.
        /// </summary>
        protected override Task OnInitializedAsync()
        {
            // When TrySingle reports no match, both flags keep their default false and the card
            // stays fully editable and deletable.
            if (CaseFile.FeeLocalAssessorApprovalCaseCards.TrySingle(x => x.FeeLocalAssessorCaseCardId == CaseCard.CaseCardId, out var feeApprovalCaseCard))
            {
                _feeApprovalExists = true;
                // A null IsApproved counts as not approved, so an approval still pending leaves
                // editing open but still blocks deletion.
                _feeApprovalExistsAndIsApproved = feeApprovalCaseCard.IsApproved.HasValue && feeApprovalCaseCard.IsApproved.Value;
            }

            // Set after the flag so the message matches the DisableDelete state passed to the
            // delete component.
            _deleteText = _feeApprovalExists
                ? "Godtgørelsesanmodning kan ikke slettes, da der findes en tilknyttet godkendelse."
                : "Vil du slette godtgørelsesanmodningen?";

            return base.OnInitializedAsync();
        }

        protected override async Task OnParametersSetAsync()
        {
            // Single throws unless exactly one damage assessment card in the case file has the
            // referenced id.
            _damageAssessmentCaseCard = CaseFile.DamageAssessmentCaseCards.Single(x => x.CaseCardId == CaseCard.DamageAssessmentCaseCardId);

            // Requires LocalAssessorUserId to have a value; the awaited lookup leaves
            // _localAssessor null until it finishes, which the render tolerates.
            _localAssessor = await UserService.GetUserInfoAsync(CaseCard.LocalAssessorUserId.Value);

            await base.OnParametersSetAsync();
        }

        /// <summary>
        /// The model argument is not used; the id to delete is taken from the current CaseCard and
        /// CaseFile instead.
        /// </summary>
        private async Task Delete(FeeLocalAssessorCaseCardModel model)
        {
            await CaseCardCrudApi.DeleteAsync(CaseFile.CaseFileId, CaseCard.CaseCardId);
        }
    }
}
