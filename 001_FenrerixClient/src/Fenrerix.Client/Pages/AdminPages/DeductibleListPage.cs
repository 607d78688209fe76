/*
 * Shows the loss event type and damage type rows returned by the service in a table with their
 * rate values, for system administrators, and opens DeductibleEditModal to edit a row.
 * _deductibles holds the fetched rows sorted by damage type display name and stays null while
 * loading. The modal receives the row, this page and an action. After a successful save it calls
 * RefreshState, which refetches the list and re-renders this page. Missing rate values render as
 * blank cells, so each row keeps its seven columns.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Shared;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Fenrerix.Client.Pages.AdminPages
{
  [Authorize(Roles = "SystemAdministrator", Policy = "ProfileComplete")]
  [Layout(typeof(AdminLayout))]
  [Route("/admin/selvrisici")]
  public class DeductibleListPage : ComponentBase
  {
    [CascadingParameter]
    public IModalService Modal { get; set; }

    [Inject] private NavigationManager _navigationManager { get; set; }
    [Inject] private ILossEventTypeDamageTypeService _lossEventTypeDamageTypeService { get; set; }

    /// <summary>
    /// Null means not yet loaded. In that case BuildRenderTree shows a loading line instead of the
    /// table.
    /// </summary>
    private IList<LossEventTypeDamageTypeModel> _deductibles;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      builder.OpenComponent<PageTitle>(0);
      builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
      {
        title.AddContent(2, "Fenrerix | Satser");
      }));
      builder.CloseComponent();
      builder.AddMarkupContent(3, "\r\n\r\n");

      builder.OpenElement(4, "div");
      builder.AddAttribute(5, "class", "d-flex flex-column gap-1 bg-white p-2");
      builder.AddMarkupContent(6, "<div class=\"d-flex flex-row justify-content-between align-items-baseline border-bottom border-2 pb-2 mb-4\"><h1>Satser</h1></div>");

      if (_deductibles == null)
      {
        builder.AddMarkupContent(7, "<p><em>Henter satser...</em></p>");
      }
      else
      {
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "d-flex flex-column gap-2");
        builder.OpenElement(10, "div");
        builder.OpenElement(11, "table");
        builder.AddAttribute(12, "class", "table border-top align-middle");
        builder.AddMarkupContent(13, "<thead><tr><th class=\"fw-normal\">Skades&#x00AD;type</th>\r\n                            <th class=\"fw-normal\">Hændelses&#x00AD;type</th>\r\n                            <th class=\"fw-normal text-end\">Standard skadesopgørelse</th>\r\n                            <th class=\"fw-normal text-end\">Min. selvrisiko</th>\r\n                            <th class=\"fw-normal text-end\">Max. selvrisiko</th>\r\n                            <th class=\"fw-normal text-end\">Standard&#x00AD;selvrisiko</th>\r\n                            <th class=\"ps-5 fw-normal text-center\">Redigér</th></tr></thead>\r\n                    ");
        builder.OpenElement(14, "tbody");

        foreach (var deductible in _deductibles)
        {
          builder.OpenElement(15, "tr");

          builder.OpenElement(16, "td");
          builder.AddContent(17, EnumHelper.GetDisplayName<DamageType>(deductible.DamageType));
          builder.CloseElement();
          builder.AddMarkupContent(18, "\r\n                                ");

          builder.OpenElement(19, "td");
          builder.AddContent(20, EnumHelper.GetDisplayName<LossEventType>(deductible.LossEventType));
          builder.CloseElement();
          builder.AddMarkupContent(21, "\r\n                                ");

          // ShowValueIfAny emits the whole td element, not just its text, so these calls sit
          // directly inside the row without an enclosing cell.
          builder.AddContent(22, ShowValueIfAny(deductible.InitialExpectedDamageAssessment, "C2"));
          builder.AddMarkupContent(23, "\r\n                                ");
          builder.AddContent(24, ShowValueIfAny(deductible.MinDeductibleAmount, "C2"));
          builder.AddMarkupContent(25, "\r\n                                ");
          builder.AddContent(26, ShowValueIfAny(deductible.MaxDeductibleAmount, "C2"));
          builder.AddMarkupContent(27, "\r\n                                ");
          builder.AddContent(28, ShowValueIfAny(deductible.StandardDeductiblePercent, "P2"));
          builder.AddMarkupContent(29, "\r\n\r\n                                ");

          builder.OpenElement(30, "td");
          builder.AddAttribute(31, "class", "ps-5 text-center");
          builder.OpenElement(32, "button");
          builder.AddAttribute(33, "type", "button");
          builder.AddAttribute(34, "class", "btn");
          builder.AddAttribute(35, "aria-label", "Redigér bruger");
          // Each row's button passes its own deductible, captured per iteration, as the modal's
          // Model.
          builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowEditDeductible(deductible, ModalAction.Modify)));
          builder.AddMarkupContent(37, "<i class=\"fa-regular fa-pencil\"></i>");
          builder.CloseElement();
          builder.CloseElement();

          builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
      }

      builder.CloseElement();
    }

    /// <summary>
    /// Public so DeductibleEditModal can call it through its Parent parameter after a save.
    /// StateHasChanged is needed because the call comes from the modal's event handler, which
    /// re-renders the modal and not this page.
    /// </summary>
    public async Task RefreshState()
    {
      _deductibles = await GetDeductibles();
      StateHasChanged();
    }

    protected override async Task OnInitializedAsync()
    {
      _deductibles = await GetDeductibles();
      await base.OnInitializedAsync();
    }

    /// <summary>
    /// OrderBy is a stable sort, so rows sharing a damage type keep the order the service returned.
    /// Sorting by display name orders rows by the text shown in the first column rather than by
    /// enum value.
    /// </summary>
    private async Task<IList<LossEventTypeDamageTypeModel>> GetDeductibles()
    {
      return (await _lossEventTypeDamageTypeService.GetAll())
        .OrderBy(_ => EnumHelper.GetDisplayName<DamageType>(_.DamageType))
        .ToList();
    }

    /// <summary>
    /// The modal is not awaited, so the list reloads only when the modal calls RefreshState.
    /// Blazored assigns parameters by name, so the keys Model, Parent and ModalAction must match
    /// the properties of DeductibleEditModal.
    /// </summary>
    private void ShowEditDeductible(LossEventTypeDamageTypeModel model, ModalAction action = ModalAction.Modify)
    {
      var modalOptions = new ModalOptions();

      var modalParameters = new ModalParameters();
      modalParameters.Add("Model", model);
      modalParameters.Add("Parent", this);
      modalParameters.Add("ModalAction", action);

      Modal.Show<DeductibleEditModal>("", modalParameters, modalOptions);
    }

    /// <summary>
    /// Returns a fragment that writes a right-aligned td with the value formatted by format under
    /// the current culture, or a td with only a non-breaking space when value is null. For example,
    /// 1500m with "C2" becomes the culture's currency text with two decimals, and 0.25m with "P2"
    /// becomes 25 percent with two decimals.
    /// </summary>
    private RenderFragment ShowValueIfAny(decimal? value, string format) => value.HasValue
      ? (RenderFragment)(cell =>
        {
          cell.OpenElement(38, "td");
          cell.AddAttribute(39, "class", "text-end");
          cell.AddContent(40, value.Value.ToString(format));
          cell.CloseElement();
        })
      : cell => cell.AddMarkupContent(41, "<td class=\"text-end\">&nbsp;</td>");
  }
}
