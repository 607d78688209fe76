/*
 * Displays a caseworker case card read-only: caseworker name, insurance company name and
 * association date inside a DisplayCard. For non-historic cards it adds, inside
 * CaseFileAuthorizeView with the Caseworker role, a delete command component and an edit button
 * that share one EditCommand. The names come from the user and insurance company services.
 * GetOrUpdateCaseWorker caches each looked-up object beside the id it was fetched for, and queries
 * again only when that id changes. It runs on both initialisation and every parameter update. On
 * the first render both hooks run, and the second call finds the ids unchanged and makes no
 * service calls.
 */
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.CaseFile;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;
using Fenrerix.Shared;

namespace Fenrerix.Client.CaseCards
{
    public class CaseworkerDisplayCard : CaseCardComponent<CaseworkerCaseCardModel>
    {
        /// <summary>
        /// The looked-up objects and the ids they belong to; a null id means nothing has been
        /// fetched yet.
        /// </summary>
        private InsuranceCompanyInfo _insuranceCompany;
        private Guid? _insuranceCompanyId;
        private UserInfo _caseWorker;
        private Guid? _caseWorkerId;

        [Inject] private IModalService ModalService { get; set; }
        [Inject] private IUserService _userService { get; set; }
        [Inject] private IInsuranceCompanyService _insuranceCompanyService { get; set; }
        [Inject] private ICaseCardCrudApi<CaseworkerCaseCardModel> _caseCardCrudApi { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DisplayCard>(0);
            builder.AddComponentParameter(1, "CaseCard", (CaseCardModel)CaseCard);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(cardBuilder =>
            {
                cardBuilder.OpenElement(3, "div");
                cardBuilder.AddAttribute(4, "class", "d-flex flex-column gap-2");
                cardBuilder.OpenElement(5, "div");
                cardBuilder.AddAttribute(6, "class", "row");

                cardBuilder.OpenComponent<SytenexDisplayField>(7);
                cardBuilder.AddComponentParameter(8, "class", "col-4");
                cardBuilder.AddComponentParameter(9, "Label", "Navn");
                cardBuilder.AddAttribute(10, "ChildContent", (RenderFragment)(fieldBuilder =>
                {
                    // The null-conditional leaves the name blank while the lookup is still
                    // pending.
                    fieldBuilder.AddContent(11, _caseWorker?.Name);
                }));
                cardBuilder.CloseComponent();
                // Whitespace markup is given its own sequence number so the renderer's diff stays
                // aligned with the field components around it.
                cardBuilder.AddMarkupContent(12, "\r\n            ");

                cardBuilder.OpenComponent<SytenexDisplayField>(13);
                cardBuilder.AddComponentParameter(14, "class", "col-4");
                cardBuilder.AddComponentParameter(15, "Label", "Forsikringsselskab");
                cardBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(fieldBuilder =>
                {
                    fieldBuilder.AddContent(17, _insuranceCompany?.Name);
                }));
                cardBuilder.CloseComponent();
                cardBuilder.AddMarkupContent(18, "\r\n            ");

                cardBuilder.OpenComponent<SytenexDisplayField>(19);
                cardBuilder.AddComponentParameter(20, "class", "col-4");
                cardBuilder.AddComponentParameter(21, "Label", "Dato for tilknytning");
                cardBuilder.AddAttribute(22, "ChildContent", (RenderFragment)(fieldBuilder =>
                {
                    // AssociationDate is nullable, so an unset date renders as empty text.
                    fieldBuilder.AddContent(23, CaseCard.AssociationDate?.ToSytenexDate());
                }));
                cardBuilder.CloseComponent();
                cardBuilder.CloseElement();

                // Historic cards are shown without any edit or delete controls.
                if (!IsHistoricCard)
                {
                    cardBuilder.OpenComponent<CaseFileAuthorizeView>(24);
                    cardBuilder.AddComponentParameter(25, "CaseFileRoles", (CaseFileRole?)CaseFileRole.Caseworker);
                    cardBuilder.AddAttribute(26, "ChildContent", (RenderFragment)(authBuilder =>
                    {
                        authBuilder.OpenElement(27, "div");
                        authBuilder.AddAttribute(28, "class", "d-flex justify-content-end");

                        // The delete component also receives EditCommand, the dialog title and the
                        // two Danish texts for the delete button and its confirmation prompt.
                        authBuilder.OpenComponent<SytenexDeleteCaseCardCommand<CaseworkerCaseCardModel, CaseworkerCaseCardForm>>(29);
                        authBuilder.AddComponentParameter(30, "Command", EditCommand);
                        authBuilder.AddComponentParameter(31, "CaseCardId", (Guid?)CaseCard.CaseCardId);
                        authBuilder.AddComponentParameter(32, "DialogTitle", "Redigér sagsbehandler");
                        authBuilder.AddComponentParameter(33, "Delete",
                            EventCallback.Factory.Create<CaseworkerCaseCardModel>(this, Delete));
                        authBuilder.AddComponentParameter(34, "DeleteButtonText", "Slet sagsbehandler");
                        authBuilder.AddComponentParameter(35, "DeleteWarningText", "Vil du slette sagsbehandleren?");
                        authBuilder.CloseComponent();
                        authBuilder.AddMarkupContent(36, "\r\n                    ");

                        authBuilder.OpenComponent<SytenexCommandButton>(37);
                        authBuilder.AddComponentParameter(38, "class", "btn btn-primary");
                        authBuilder.AddComponentParameter(39, "Command", (ICommand)EditCommand);
                        // Editing is disabled once the case file is closed; the delete component
                        // gets no such flag here.
                        authBuilder.AddComponentParameter(40, "Disabled", CaseFile.CaseClosed);
                        authBuilder.AddAttribute(41, "ChildContent", (RenderFragment)(buttonBuilder =>
                        {
                            buttonBuilder.AddMarkupContent(42, "<i class=\"fa-duotone fa-pencil\"></i>\r\n                        ");
                            buttonBuilder.AddMarkupContent(43, "<span>Redigér</span>");
                        }));
                        authBuilder.CloseComponent();

                        authBuilder.CloseElement();
                    }));
                    cardBuilder.CloseComponent();
                }

                cardBuilder.CloseElement();
            }));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            await GetOrUpdateCaseWorker();
        }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
            await GetOrUpdateCaseWorker();
        }

        /// <summary>
        /// Compares the card's current UserId with the cached id; the lifted comparison against a
        /// null cache is true, so the first call always fetches. Example: the card first has user
        /// A, so the lookup runs. A later parameter update with user A again skips it. A switch to
        /// user B fetches B's info.
        /// </summary>
        private async Task GetOrUpdateCaseWorker()
        {
            var userId = CaseCard.UserId;
            if (userId != _caseWorkerId)
            {
                _caseWorkerId = userId;
                _caseWorker = await _userService.GetUserInfoAsync(userId);
            }

            // Reading .Value throws if the lead insurance card has no company id, so this requires
            // that the lead card be populated.
            var insuranceCompanyId = CaseFile.LeadInsuranceCaseCard.InsuranceCompanyId.Value;
            if (insuranceCompanyId != _insuranceCompanyId)
            {
                _insuranceCompanyId = insuranceCompanyId;
                _insuranceCompany =
                    await _insuranceCompanyService.GetInsuranceCompanyInfo(_insuranceCompanyId.Value);
            }
        }

        /// <summary>
        /// Created once per component and passed to both the delete component and the edit button,
        /// so they act on the same command instance.
        /// </summary>
        public DelegateCommand EditCommand { get; } = new();

        /// <summary>
        /// The model argument is not used; the delete is addressed by the current case file and
        /// card ids.
        /// </summary>
        async Task Delete(CaseworkerCaseCardModel model)
        {
            await _caseCardCrudApi.DeleteAsync(CaseFile.CaseFileId, CaseCard.CaseCardId);
        }
    }
}
