/*
 * Renders the body fields of a fee rate modal: loss event type, fee rate type, start date and
 * amount. They are bound two-way to the FeeRate object of the cascaded FeeRatesModal. The loss
 * event type dropdown receives the predicate supplied by the parent as its DisplayIf parameter.
 * Both type fields are read-only in Modify mode, while the date and amount carry no read-only
 * setting. Changing the start date also calls the modal's ResetFooterText.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Blazored.Modal;
using Blazored.Modal.Services;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Fast.Components.FluentUI;
using Newtonsoft.Json;

namespace Fenrerix.Client.Pages.AdminPages;

[Layout(typeof(AdminLayout))]
public class FeeRatesForm : ComponentBase
{
    /// <summary>
    /// Same reference as EditModal.FeeRate, assigned in OnInitializedAsync before the first render,
    /// so edits land directly in the modal's object.
    /// </summary>
    private FeeRateModel Model { get; set; } = default!;

    [CascadingParameter]
    public FeeRatesModal EditModal { get; set; } = default!;

    [Parameter]
    public Func<LossEventType, bool> AuthorizedLossEventTypesContainsType { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal-body d-flex flex-column gap-3");

        builder.OpenComponent<SytenexInputEnum<LossEventType>>(2);
        builder.AddComponentParameter(3, "Label", "Hændelsestype");
        builder.AddComponentParameter(4, "Placeholder", "Vælg hændelsestype");
        builder.AddComponentParameter(5, "DisplayIf", AuthorizedLossEventTypesContainsType);
        // The type fields lock when the modal is in Modify mode, so an existing rate keeps its
        // loss event type and fee rate type.
        builder.AddComponentParameter(6, "IsReadOnly", EditModal.ModalAction == ModalAction.Modify);
        builder.AddComponentParameter(7, "Value", Model.LossEventType);
        builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<LossEventType>(this, value => { Model.LossEventType = value; }));
        builder.AddComponentParameter(9, "ValueExpression", (Expression<Func<LossEventType>>)(() => Model.LossEventType));
        builder.CloseComponent();
        builder.AddMarkupContent(10, "\r\n    ");

        builder.OpenComponent<SytenexInputEnum<FeeRateType>>(11);
        builder.AddComponentParameter(12, "Label", "Sats");
        builder.AddComponentParameter(13, "Placeholder", "Vælg sats");
        builder.AddComponentParameter(14, "IsReadOnly", EditModal.ModalAction == ModalAction.Modify);
        builder.AddComponentParameter(15, "Value", Model.FeeRateType);
        builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<FeeRateType>(this, value => { Model.FeeRateType = value; }));
        builder.AddComponentParameter(17, "ValueExpression", (Expression<Func<FeeRateType>>)(() => Model.FeeRateType));
        builder.CloseComponent();
        builder.AddMarkupContent(18, "\r\n    ");

        // Unlike the two type fields, the start date has no IsReadOnly parameter. Besides updating
        // the model, it calls EditModal.ResetFooterText through ExtraValueChangedCallback, a
        // delegate created from the modal instance captured at render time.
        builder.OpenComponent<SytenexInputDate<DateTimeOffset?>>(19);
        builder.AddComponentParameter(20, "Label", "Startdato");
        builder.AddComponentParameter(21, "ExtraValueChangedCallback", EventCallback.Factory.Create(this, new Action(EditModal.ResetFooterText)));
        builder.AddComponentParameter(22, "Value", Model.StartDate);
        builder.AddComponentParameter(23, "ValueChanged", (EventCallback<DateTimeOffset?>?)EventCallback.Factory.Create<DateTimeOffset?>(this, value => { Model.StartDate = value; }));
        builder.AddComponentParameter(24, "ValueExpression", (Expression<Func<DateTimeOffset?>>)(() => Model.StartDate));
        builder.CloseComponent();
        builder.AddMarkupContent(25, "\r\n    ");

        // The amount input binds a nullable decimal, shown with the "kr." unit, and is likewise
        // editable in every mode.
        builder.OpenComponent<SytenexInputDecimal>(26);
        builder.AddComponentParameter(27, "Label", "Beløb");
        builder.AddComponentParameter(28, "Unit", "kr.");
        builder.AddComponentParameter(29, "Value", Model.FeeRateAmount);
        builder.AddComponentParameter(30, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value => { Model.FeeRateAmount = value; }));
        builder.AddComponentParameter(31, "ValueExpression", (Expression<Func<decimal?>>)(() => Model.FeeRateAmount));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Reads EditModal.FeeRate once, so later changes to that modal property do not reassign Model.
    /// </summary>
    protected override Task OnInitializedAsync()
    {
        Model = EditModal.FeeRate;
        return base.OnInitializedAsync();
    }
}
