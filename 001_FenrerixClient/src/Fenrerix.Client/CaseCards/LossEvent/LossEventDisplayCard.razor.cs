/*
 * Shows a read-only summary of a loss-event case card, with an edit button for caseworkers. For a
 * declared event, the title, type, date and affected zip codes come from a LossEventInfo fetched
 * by id through ILossEventService; for an undeclared event they come from the CaseCard's own
 * fields. GetOrUpdateLossEventInfo runs at initialization and on every parameter update, and the
 * cached _lossEventId stops it from fetching again while the card still points at the same event.
 * Unless the card is historic, an edit command set up with LossEventCaseCardForm and a button
 * sharing EditCommand are rendered, and the button is disabled once the case file is closed.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;
using Fenrerix.Client.Shared.CaseFile;
using System.Threading.Tasks;

namespace Fenrerix.Client.CaseCards
{
    public class LossEventDisplayCard : CaseCardComponent<LossEventCaseCardModel>
    {
        [Inject]
        private ICaseCardCrudApi<LossEventCaseCardModel> CaseCardCrudApi { get; set; } = null!;

        [Inject]
        private ILossEventService LossEventService { get; set; } = null!;

        /// <summary>
        /// The same instance goes to the edit-command component and to the button, which is how the
        /// button reaches that component's command.
        /// </summary>
        public DelegateCommand EditCommand { get; } = new DelegateCommand();

        /// <summary>
        /// Details of the declared event; null until the first fetch completes, and while null the
        /// declared branch renders empty title, type, date and zip-code fields.
        /// </summary>
        private LossEventInfo? _lossEventInfo;

        /// <summary>
        /// Id the current _lossEventInfo was fetched for, compared with CaseCard.LossEventId to
        /// skip repeat fetches.
        /// </summary>
        private Guid? _lossEventId;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<DisplayCard>(0);
            __builder.AddComponentParameter(1, "CaseCard", (CaseCardModel)CaseCard);
            __builder.AddAttribute(2, "ChildContent", (RenderFragment)(cardBuilder =>
            {
                cardBuilder.OpenElement(3, "div");
                cardBuilder.AddAttribute(4, "class", "d-flex flex-column gap-2");

                // IsDeclared picks the data source: the fetched event when declared, the card's
                // own fields otherwise.
                if (CaseCard.IsDeclared)
                {
                    cardBuilder.OpenElement(5, "div");
                    cardBuilder.AddAttribute(6, "class", "row");

                    cardBuilder.OpenComponent<SytenexDisplayField>(7);
                    cardBuilder.AddComponentParameter(8, "class", "col-4");
                    cardBuilder.AddComponentParameter(9, "Label", "Hændelse");
                    cardBuilder.AddAttribute(10, "ChildContent", (RenderFragment)(fieldBuilder =>
                    {
                        fieldBuilder.AddContent(11, _lossEventInfo?.Title);
                    }));
                    cardBuilder.CloseComponent();

                    cardBuilder.AddMarkupContent(12, "\r\n                ");

                    cardBuilder.OpenComponent<SytenexDisplayField>(13);
                    cardBuilder.AddComponentParameter(14, "class", "col-4");
                    cardBuilder.AddComponentParameter(15, "Label", "Type");
                    cardBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(fieldBuilder =>
                    {
                        // Guarded so GetDisplayName is only called once the event has loaded.
                        fieldBuilder.AddContent(17, _lossEventInfo is null ? null : EnumHelper.GetDisplayName(_lossEventInfo.LossEventType));
                    }));
                    cardBuilder.CloseComponent();

                    cardBuilder.AddMarkupContent(18, "\r\n                ");

                    cardBuilder.OpenComponent<SytenexDisplayField>(19);
                    cardBuilder.AddComponentParameter(20, "class", "col-4");
                    cardBuilder.AddComponentParameter(21, "Label", "Hændelsesdato");
                    cardBuilder.AddAttribute(22, "ChildContent", (RenderFragment)(fieldBuilder =>
                    {
                        fieldBuilder.AddContent(23, _lossEventInfo?.EventDate.ToSytenexDate());
                    }));
                    cardBuilder.CloseComponent();

                    cardBuilder.CloseElement();

                    cardBuilder.OpenElement(24, "div");
                    cardBuilder.AddAttribute(25, "class", "row");
                    cardBuilder.OpenComponent<SytenexDisplayField>(26);
                    cardBuilder.AddComponentParameter(27, "class", "col-4");
                    cardBuilder.AddComponentParameter(28, "Label", "Berørte postnumre");
                    cardBuilder.AddAttribute(29, "ChildContent", (RenderFragment)(fieldBuilder =>
                    {
                        // Blank or whitespace zip codes mean the event covers every zip code and
                        // show "Alle"; before the event loads the field shows an empty string.
                        fieldBuilder.AddContent(30, _lossEventInfo is not null
                            ? _lossEventInfo.AffectedZipCodes.IsNullOrWhiteSpace() ? "Alle" : _lossEventInfo.AffectedZipCodes
                            : "");
                    }));
                    cardBuilder.CloseComponent();
                    cardBuilder.CloseElement();
                }
                else
                {
                    cardBuilder.OpenElement(31, "div");
                    cardBuilder.AddAttribute(32, "class", "row");

                    cardBuilder.OpenElement(33, "div");
                    cardBuilder.AddAttribute(34, "class", "col-4");
                    cardBuilder.OpenComponent<SytenexDisplayField>(35);
                    cardBuilder.AddComponentParameter(36, "Label", "Hændelse");
                    cardBuilder.AddAttribute(37, "ChildContent", (RenderFragment)(fieldBuilder =>
                    {
                        // Added as markup, so the icon tag renders as HTML rather than as escaped
                        // text.
                        fieldBuilder.AddMarkupContent(38, "Uerklæret hændelse <i class=\"fa-regular fa-circle-exclamation\"></i>");
                    }));
                    cardBuilder.CloseComponent();
                    cardBuilder.AddMarkupContent(39, "\r\n                    ");
                    cardBuilder.OpenElement(40, "div");
                    cardBuilder.AddAttribute(41, "class", "text-muted");
                    cardBuilder.AddContent(42, CaseCard.LossEventDescription);
                    cardBuilder.CloseElement();
                    cardBuilder.CloseElement();

                    cardBuilder.AddMarkupContent(43, "\r\n                ");

                    cardBuilder.OpenComponent<SytenexDisplayField>(44);
                    cardBuilder.AddComponentParameter(45, "class", "col-4");
                    cardBuilder.AddComponentParameter(46, "Label", "Type");
                    cardBuilder.AddAttribute(47, "ChildContent", (RenderFragment)(fieldBuilder =>
                    {
                        // The undeclared branch reads LossEventType and LossEventDate with ! and
                        // .Value, so both must be set on an undeclared card; the edit form marks
                        // them required.
                        fieldBuilder.AddContent(48, EnumHelper.GetDisplayName(CaseCard.LossEventType!.Value));
                    }));
                    cardBuilder.CloseComponent();

                    cardBuilder.AddMarkupContent(49, "\r\n                ");

                    cardBuilder.OpenComponent<SytenexDisplayField>(50);
                    cardBuilder.AddComponentParameter(51, "class", "col-4");
                    cardBuilder.AddComponentParameter(52, "Label", "Hændelsesdato");
                    cardBuilder.AddAttribute(53, "ChildContent", (RenderFragment)(fieldBuilder =>
                    {
                        fieldBuilder.AddContent(54, CaseCard.LossEventDate!.Value.ToSytenexDate());
                    }));
                    cardBuilder.CloseComponent();

                    cardBuilder.CloseElement();
                }

                // Historic cards get no edit controls; current cards wrap them in a
                // CaseFileAuthorizeView with the Caseworker case-file role.
                if (!IsHistoricCard)
                {
                    cardBuilder.OpenComponent<CaseFileAuthorizeView>(55);
                    cardBuilder.AddComponentParameter(56, "CaseFileRoles", (CaseFileRole?)CaseFileRole.Caseworker);
                    cardBuilder.AddAttribute(57, "ChildContent", (RenderFragment)(viewBuilder =>
                    {
                        viewBuilder.OpenElement(58, "div");
                        viewBuilder.AddAttribute(59, "class", "d-flex justify-content-end");

                        viewBuilder.OpenComponent<SytenexEditCaseCardCommand<LossEventCaseCardModel, LossEventCaseCardForm>>(60);
                        viewBuilder.AddComponentParameter(61, "Command", EditCommand);
                        viewBuilder.AddComponentParameter(62, "CaseCardId", (Guid?)CaseCard.CaseCardId);
                        viewBuilder.AddComponentParameter(63, "DialogTitle", "Redigér hændelse");
                        viewBuilder.CloseComponent();

                        viewBuilder.AddMarkupContent(64, "\r\n                    ");

                        viewBuilder.OpenComponent<SytenexCommandButton>(65);
                        viewBuilder.AddComponentParameter(66, "class", "btn btn-primary");
                        viewBuilder.AddComponentParameter(67, "Command", (ICommand)EditCommand);
                        // Disabled while the case file is closed; the edit-command component above
                        // is still rendered.
                        viewBuilder.AddComponentParameter(68, "Disabled", CaseFile.CaseClosed);
                        viewBuilder.AddAttribute(69, "ChildContent", (RenderFragment)(buttonBuilder =>
                        {
                            buttonBuilder.AddMarkupContent(70, "<i class=\"fa-duotone fa-pencil\"></i>\r\n                        ");
                            buttonBuilder.AddMarkupContent(71, "<span>Redigér</span>");
                        }));
                        viewBuilder.CloseComponent();

                        viewBuilder.CloseElement();
                    }));
                    cardBuilder.CloseComponent();
                }

                cardBuilder.CloseElement();
            }));
            __builder.CloseComponent();
        }

        /// <summary>
        /// On first render Blazor runs OnInitializedAsync and then OnParametersSetAsync, so both
        /// call the fetch; the id check makes the second call skip.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await GetOrUpdateLossEventInfo();

            await base.OnInitializedAsync();
        }

        /// <summary>
        /// Covers later parameter changes, such as the card now pointing at a different event.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await GetOrUpdateLossEventInfo();

            await base.OnParametersSetAsync();
        }

        private async Task GetOrUpdateLossEventInfo()
        {
            // Fetches only for a declared card whose id differs from the cached one: a switch from
            // event A to B fetches again, while a rerender with A skips. If the card becomes
            // undeclared or loses its id, the old info is kept but only the declared branch reads
            // it.
            if (CaseCard.IsDeclared && CaseCard.LossEventId.HasValue && _lossEventId != CaseCard.LossEventId)
            {
                // The id is cached before the await, so a parameter update that arrives during the
                // fetch with the same id sees it as current and does not start a second fetch.
                _lossEventId = CaseCard.LossEventId;
                _lossEventInfo = await LossEventService.GetLossEventsInfoAsync(_lossEventId.Value);
            }
        }
    }
}
