/*
 * Renders the body of the rate edit modal. The row's damage type and loss event type appear as
 * read-only display names, and four nullable decimal inputs are bound two ways to the row's
 * amounts and percentage. The row comes from the cascaded DeductibleEditModal, and every
 * ValueChanged setter writes into the Model obtained from it, which is the object the modal's
 * EditForm validates and submits.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Shared;
using Fenrerix.Shared;
using Fenrerix.Domain.Core;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Fenrerix.Client.Pages.AdminPages
{
  [Layout(typeof(AdminLayout))]
  public class DeductibleForm : ComponentBase
  {
    /// <summary>
    /// Supplied by the CascadingValue in DeductibleEditModal. If this form is rendered outside it,
    /// EditModal is null and initialization throws when it reads Model.
    /// </summary>
    [CascadingParameter]
    public DeductibleEditModal EditModal { get; set; }

    private LossEventTypeDamageTypeModel Model { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      builder.OpenElement(0, "div");
      builder.AddAttribute(1, "class", "modal-body d-flex flex-column gap-3");

      builder.OpenElement(2, "div");
      builder.AddAttribute(3, "class", "row");

      builder.OpenComponent<SytenexDisplayField>(4);
      builder.AddAttribute(5, "Label", "Skadetype");
      builder.AddAttribute(6, "class", "col-6");
      builder.AddAttribute(7, "ChildContent", (RenderFragment)(field =>
      {
        field.AddContent(8, EnumHelper.GetDisplayName<DamageType>(Model.DamageType));
      }));
      builder.CloseComponent();
      builder.AddMarkupContent(9, "\r\n        ");

      builder.OpenComponent<SytenexDisplayField>(10);
      builder.AddAttribute(11, "Label", "Hændelsestype");
      builder.AddAttribute(12, "class", "col-6");
      builder.AddAttribute(13, "ChildContent", (RenderFragment)(field =>
      {
        field.AddContent(14, EnumHelper.GetDisplayName<LossEventType>(Model.LossEventType));
      }));
      builder.CloseComponent();

      builder.CloseElement();
      builder.AddMarkupContent(15, "\r\n    ");

      // Each input receives three things: Value for display, ValueChanged to write the edited
      // value back into Model, and ValueExpression so validation messages can be tied to that
      // property.
      builder.OpenComponent<SytenexInputDecimal>(16);
      builder.AddAttribute(17, "Label", "Standard skadesopgørelse");
      builder.AddAttribute(18, "Unit", "kr.");
      builder.AddAttribute(19, "Value", Model.InitialExpectedDamageAssessment);
      builder.AddAttribute(20, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value => Model.InitialExpectedDamageAssessment = value));
      builder.AddAttribute(21, "ValueExpression", (Expression<Func<decimal?>>)(() => Model.InitialExpectedDamageAssessment));
      builder.CloseComponent();
      builder.AddMarkupContent(22, "\r\n    ");

      builder.OpenComponent<SytenexInputDecimal>(23);
      builder.AddAttribute(24, "Label", "Min. selvrisiko");
      builder.AddAttribute(25, "Unit", "kr.");
      builder.AddAttribute(26, "Value", Model.MinDeductibleAmount);
      builder.AddAttribute(27, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value => Model.MinDeductibleAmount = value));
      builder.AddAttribute(28, "ValueExpression", (Expression<Func<decimal?>>)(() => Model.MinDeductibleAmount));
      builder.CloseComponent();
      builder.AddMarkupContent(29, "\r\n    ");

      builder.OpenComponent<SytenexInputDecimal>(30);
      builder.AddAttribute(31, "Label", "Max. selvrisiko");
      builder.AddAttribute(32, "Unit", "kr.");
      builder.AddAttribute(33, "Value", Model.MaxDeductibleAmount);
      builder.AddAttribute(34, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value => Model.MaxDeductibleAmount = value));
      builder.AddAttribute(35, "ValueExpression", (Expression<Func<decimal?>>)(() => Model.MaxDeductibleAmount));
      builder.CloseComponent();
      builder.AddMarkupContent(36, "\r\n    ");

      // The list page formats StandardDeductiblePercent with "P2", which multiplies by 100, so a
      // stored 0.25 appears there as 25 percent.
      builder.OpenComponent<SytenexInputPercent>(37);
      builder.AddAttribute(38, "Label", "Standardselvrisiko");
      builder.AddAttribute(39, "Value", Model.StandardDeductiblePercent);
      builder.AddAttribute(40, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value => Model.StandardDeductiblePercent = value));
      builder.AddAttribute(41, "ValueExpression", (Expression<Func<decimal?>>)(() => Model.StandardDeductiblePercent));
      builder.CloseComponent();

      builder.CloseElement();
    }

    /// <summary>
    /// Returns an already completed task, and ComponentBase runs initialization before the first
    /// render, so Model is set before BuildRenderTree dereferences it.
    /// </summary>
    protected override Task OnInitializedAsync()
    {
      Model = EditModal.Model;

      return base.OnInitializedAsync();
    }
  }
}
