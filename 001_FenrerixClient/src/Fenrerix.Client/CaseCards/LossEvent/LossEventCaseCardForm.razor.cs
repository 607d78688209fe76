/*
 * Renders the edit form for a loss-event case card and prepares the two lists it offers.
 * OnInitializedAsync loads all loss events newest first, then narrows the allowed event types and
 * the event list: to the insurance company's caseworker types when InsuranceCompanyId is set,
 * otherwise to every LossEventType except Unknown, and finally to the model's own type if one is
 * already chosen. BuildRenderTree reads those lists and Model. The event picker and declared
 * checkbox appear only outside wizard mode, and the type, date and description fields appear only
 * for an undeclared event. Each input writes straight back into Model through its ValueChanged
 * callback, so toggling IsDeclared changes which fields show on the next render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.CaseCards
{
    /// <summary>
    /// Both lifecycle and rendering code check Model for null; while it is null no lists are
    /// narrowed to a type and nothing is rendered.
    /// </summary>
    public class LossEventCaseCardForm : CaseCardForm<LossEventCaseCardModel>
    {
        [CascadingParameter]
        private Task<AuthenticationState>? AuthenticationStateTask { get; set; }

        [Inject]
        private ILossEventService LossEventService { get; set; } = null!;

        /// <summary>
        /// When true, the declared-event picker and the declared checkbox are not rendered, leaving
        /// only the type, date and description block, which itself shows only when Model.IsDeclared
        /// is false.
        /// </summary>
        [Parameter]
        public bool IsWizardStep { get; set; } = false;

        /// <summary>
        /// When set, limits both the selectable types and the listed events to the types returned
        /// for this company; when null, every type except Unknown is allowed and the event list is
        /// not filtered by type.
        /// </summary>
        [Parameter]
        public Guid? InsuranceCompanyId { get; set; }

        /// <summary>
        /// Types the type dropdown may show, checked by its DisplayIf filter on every render;
        /// starts empty and is replaced during OnInitializedAsync.
        /// </summary>
        private IList<LossEventType> _allowedEventTypes = new List<LossEventType>();

        /// <summary>
        /// Options for the declared-event picker, kept newest EventDate first; the later Where
        /// filters keep that order because Where preserves sequence order.
        /// </summary>
        private IList<LossEventInfo> _lossEvents = new List<LossEventInfo>();

        protected override async Task OnInitializedAsync()
        {
            // Sorting happens once, here; if events A, B and C are newest to oldest and B is
            // filtered out, the picker shows A then C.
            _lossEvents = (await LossEventService.GetLossEventsInfosAsync()).OrderByDescending(x => x.EventDate).ToList();

            if (InsuranceCompanyId != null)
            {
                // The company's caseworker types replace the default set, and events of any other
                // type are dropped; if the company returns two types, only events of those two
                // types remain in the picker.
                _allowedEventTypes = await LossEventService.GetCaseWorkerLossEventTypesForCompany(InsuranceCompanyId!.Value);
                _lossEvents = _lossEvents.Where(x => _allowedEventTypes.Contains(x.LossEventType)).ToList();
            }
            else
            {
                // Without a company, every enum value except Unknown is offered and all loaded
                // events stay in the list.
                _allowedEventTypes = Enum.GetValues<LossEventType>().Where(x => x != LossEventType.Unknown).ToList();
            }

            if (Model != null)
            {
                // A type already on the model pins the form to it: the picker keeps only events of
                // that type and the dropdown offers only that value, so an edit cannot move the
                // card to another type.
                if (Model.LossEventType != null)
                {
                    _lossEvents = _lossEvents.Where(x => x.LossEventType == Model.LossEventType)
                        .ToList();

                    // This replaces the company list instead of intersecting with it, so the
                    // model's type is offered even if the company did not return it; the event
                    // list was already company-filtered, though, so the picker can end up empty.
                    _allowedEventTypes = new List<LossEventType> { Model.LossEventType.Value };
                }
            }

            await base.OnInitializedAsync();
        }

        /// <summary>
        /// Sequence numbers are fixed per source position so Blazor's diff can match frames between
        /// renders; a new frame needs its own unused literal rather than a shifted or reused one.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (Model != null)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "modal-body d-flex flex-column gap-3");

                if (!IsWizardStep)
                {
                    __builder.OpenElement(2, "div");
                    __builder.AddAttribute(3, "class", "row");

                    __builder.OpenElement(4, "div");
                    __builder.AddAttribute(5, "class", "col-6");
                    // IsDeclared chooses between a live picker over _lossEvents and a read-only
                    // picker with no options and the undeclared placeholder; both bind to
                    // Model.LossEventId.
                    if (Model.IsDeclared)
                    {
                        __builder.OpenComponent<SytenexInputSelect<LossEventInfo, Guid?>>(6);
                        __builder.AddComponentParameter(7, "AllOptions", (IEnumerable<LossEventInfo>)_lossEvents);
                        __builder.AddComponentParameter(8, "Label", "Hændelse");
                        // Options are keyed by DeclaredLossEventId, so choosing an event stores
                        // its DeclaredLossEventId in Model.LossEventId.
                        __builder.AddComponentParameter(9, "ValueSelector", new Func<LossEventInfo, Guid?>(info => info.DeclaredLossEventId));
                        __builder.AddComponentParameter(10, "Placeholder", "Vælg hændelse");
                        __builder.AddComponentParameter(11, "Value", Model.LossEventId);
                        __builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => { Model.LossEventId = value; }));
                        __builder.AddComponentParameter(13, "ValueExpression", (Expression<Func<Guid?>>)(() => Model.LossEventId));
                        // Each option is rendered as its title followed by its EventDate in
                        // parentheses, formatted with ToSytenexListDate.
                        __builder.AddAttribute(14, "ItemTemplate", (RenderFragment<LossEventInfo>)(context => itemBuilder =>
                        {
                            itemBuilder.OpenElement(15, "span");
                            itemBuilder.AddContent(16, context.Title);
                            itemBuilder.CloseElement();
                            itemBuilder.AddMarkupContent(17, "\r\n                                ");
                            itemBuilder.OpenElement(18, "span");
                            itemBuilder.AddContent(19, "(");
                            itemBuilder.AddContent(20, context.EventDate.ToSytenexListDate());
                            itemBuilder.AddContent(21, ")");
                            itemBuilder.CloseElement();
                        }));
                        __builder.CloseComponent();
                    }
                    else
                    {
                        __builder.OpenComponent<SytenexInputSelect<LossEventInfo, Guid?>>(22);
                        // With no options and IsReadOnly set, the field only shows its
                        // placeholder, but its value binding still points at LossEventId.
                        __builder.AddComponentParameter(23, "AllOptions", default(IEnumerable<LossEventInfo>));
                        __builder.AddComponentParameter(24, "Label", "Hændelse");
                        __builder.AddComponentParameter(25, "ValueSelector", new Func<LossEventInfo, Guid?>(info => info.DeclaredLossEventId));
                        __builder.AddComponentParameter(26, "Placeholder", "Uerklæret hændelse");
                        __builder.AddComponentParameter(27, "IsReadOnly", true);
                        __builder.AddComponentParameter(28, "Value", Model.LossEventId);
                        __builder.AddComponentParameter(29, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => { Model.LossEventId = value; }));
                        __builder.AddComponentParameter(30, "ValueExpression", (Expression<Func<Guid?>>)(() => Model.LossEventId));
                        __builder.CloseComponent();
                    }
                    __builder.CloseElement();

                    __builder.AddMarkupContent(31, "\r\n                ");

                    __builder.OpenElement(32, "div");
                    __builder.AddAttribute(33, "class", "col-4 d-flex align-self-end pb-1");
                    __builder.OpenComponent<SytenexInputCheckbox>(34);
                    // Bound to IsDeclared with Negated set; changing it flips which picker branch
                    // above and whether the field block below renders.
                    __builder.AddComponentParameter(35, "Negated", true);
                    __builder.AddComponentParameter(36, "Label", "Uerklæret hændelse som ikke findes på listen");
                    __builder.AddComponentParameter(37, "Value", Model.IsDeclared);
                    __builder.AddComponentParameter(38, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { Model.IsDeclared = value; }));
                    __builder.AddComponentParameter(39, "ValueExpression", (Expression<Func<bool>>)(() => Model.IsDeclared));
                    __builder.CloseComponent();
                    __builder.CloseElement();

                    __builder.CloseElement();
                }

                // The manual type, date and description fields belong only to an undeclared event;
                // when IsDeclared is true none of them render.
                if (!Model.IsDeclared)
                {
                    __builder.OpenElement(40, "div");
                    __builder.AddAttribute(41, "class", "row");

                    __builder.OpenComponent<SytenexInputNullableEnum<LossEventType>>(42);
                    __builder.AddComponentParameter(43, "class", "col-6");
                    // DisplayIf hides every enum option outside _allowedEventTypes; when the model
                    // already has a type, exactly one option is left.
                    __builder.AddComponentParameter(44, "DisplayIf", new Func<LossEventType?, bool>(x => x.HasValue && _allowedEventTypes.Contains(x.Value)));
                    __builder.AddComponentParameter(45, "Label", "Type");
                    __builder.AddComponentParameter(46, "IsRequired", true);
                    __builder.AddComponentParameter(47, "Placeholder", "Vælg type");
                    __builder.AddComponentParameter(48, "Value", Model.LossEventType);
                    __builder.AddComponentParameter(49, "ValueChanged", EventCallback.Factory.Create<LossEventType?>(this, value => { Model.LossEventType = value; }));
                    __builder.AddComponentParameter(50, "ValueExpression", (Expression<Func<LossEventType?>>)(() => Model.LossEventType));
                    __builder.CloseComponent();

                    __builder.AddMarkupContent(51, "\r\n                ");

                    __builder.OpenComponent<SytenexInputDate<DateTime?>>(52);
                    __builder.AddComponentParameter(53, "class", "col-6");
                    __builder.AddComponentParameter(54, "Label", "Hændelsesdato");
                    __builder.AddComponentParameter(55, "IsRequired", true);
                    __builder.AddComponentParameter(56, "Value", Model.LossEventDate);
                    __builder.AddComponentParameter(57, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => { Model.LossEventDate = value; }));
                    __builder.AddComponentParameter(58, "ValueExpression", (Expression<Func<DateTime?>>)(() => Model.LossEventDate));
                    __builder.CloseComponent();

                    __builder.CloseElement();

                    __builder.OpenElement(59, "div");
                    __builder.AddAttribute(60, "class", "row");
                    __builder.OpenComponent<SytenexInputTextArea>(61);
                    __builder.AddComponentParameter(62, "Label", "Kort beskrivelse af hændelsen som var årsag til skaden");
                    __builder.AddComponentParameter(63, "IsRequired", true);
                    __builder.AddComponentParameter(64, "Value", Model.LossEventDescription);
                    __builder.AddComponentParameter(65, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { Model.LossEventDescription = value; }));
                    __builder.AddComponentParameter(66, "ValueExpression", (Expression<Func<string>>)(() => Model.LossEventDescription));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                }

                __builder.CloseElement();
            }
        }
    }
}
