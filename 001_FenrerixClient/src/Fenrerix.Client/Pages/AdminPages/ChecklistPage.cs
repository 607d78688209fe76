/*
 * Lists checklist items for system administrators and lets them delete an item or open a modal to
 * add one. After every change the page reloads the full list from IChecklistService. The cached
 * _items list is the only state. GetItems replaces it wholesale, and each render sorts it again,
 * so the table shows the result of the last fetch. Both a deletion and a non-cancelled modal end
 * in GetItems, and because the click handlers are EventCallbacks bound to this page, the page
 * re-renders once those tasks finish.
 */
using System.Net.Http;
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Fenrerix.Client.Pages.AdminPages
{
  [Authorize(Roles = "SystemAdministrator", Policy = "ProfileComplete")]
  [Layout(typeof(AdminLayout))]
  [Route("/admin/tjeklister")]
  public class ChecklistPage : ComponentBase
  {
    [Inject]
    private IChecklistService ChecklistService { get; set; }

    /// <summary>
    /// Null until the first GetItems finishes. While it is null, BuildRenderTree renders only the
    /// heading and the add button and skips the table.
    /// </summary>
    private IList<ChecklistItemModel> _items { get; set; }

    [CascadingParameter] public IModalService ModalService { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      builder.OpenComponent<PageTitle>(0);
      builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
      {
        title.AddMarkupContent(2, "\r\n    Fenrerix | Tjeklister\r\n");
      }));
      builder.CloseComponent();
      builder.AddMarkupContent(3, "\r\n\r\n\r\n");

      builder.OpenElement(4, "div");
      builder.AddAttribute(5, "class", "d-flex flex-column gap-1 bg-white p-2");

      builder.OpenElement(6, "div");
      builder.AddAttribute(7, "class", "d-flex flex-row justify-content-between align-items-baseline border-bottom border-2 pb-2 mb-4");
      builder.AddMarkupContent(8, "<h1>Tjeklister</h1>\r\n        ");
      builder.OpenElement(9, "button");
      builder.AddAttribute(10, "class", "btn btn-primary");
      builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddCheckPointModal));
      builder.AddContent(12, "Nyt tjeklistepunkt");
      builder.CloseElement();
      builder.CloseElement();

      if (_items != null)
      {
        builder.OpenElement(13, "div");
        builder.OpenElement(14, "table");
        builder.AddAttribute(15, "class", "table border-top align-middle");
        builder.AddMarkupContent(16, "<thead><tr><th class=\"col-2 fw-normal\">Sagskorttype</th>\r\n                        <th class=\"col-1 fw-normal\">Prioritet</th>\r\n                        <th class=\"col-8 fw-normal\">Tjeklistepunkt</th>\r\n                        <th class=\"col-1 fw-normal text-center\">Slet</th></tr></thead>\r\n\r\n                ");
        builder.OpenElement(17, "tbody");

        // Sorting happens at every render. Rows are ordered first by the card type's display name,
        // so the order follows the shown text rather than the enum value. Ties are then ordered by
        // SortPriority through NullLastComparer, and then by Text. For example, two items of the
        // same type with priorities 2 and 1 appear as 1, then 2.
        var sortedItems = _items
          .OrderBy(x => EnumHelper.GetDisplayName<CaseCardType>(x.CaseCardType))
          .ThenBy(x => x.SortPriority, new NullLastComparer())
          .ThenBy(x => x.Text);

        foreach (var item in sortedItems)
        {
          builder.OpenElement(18, "tr");

          builder.OpenElement(19, "td");
          builder.AddAttribute(20, "class", "col-2");
          builder.AddContent(21, EnumHelper.GetDisplayName<CaseCardType>(item.CaseCardType));
          builder.CloseElement();
          builder.AddMarkupContent(22, "\r\n                            ");

          builder.OpenElement(23, "td");
          builder.AddAttribute(24, "class", "col-1");
          builder.AddContent(25, item.SortPriority);
          builder.CloseElement();
          builder.AddMarkupContent(26, "\r\n                            ");

          builder.OpenElement(27, "td");
          builder.AddAttribute(28, "class", "col-8");
          builder.AddContent(29, item.Text);
          builder.CloseElement();
          builder.AddMarkupContent(30, "\r\n                            ");

          builder.OpenElement(31, "td");
          builder.AddAttribute(32, "class", "col-1 text-center");
          builder.OpenElement(33, "button");
          builder.AddAttribute(34, "type", "button");
          builder.AddAttribute(35, "class", "btn");
          builder.AddAttribute(36, "aria-label", "Slet tjeklistepunkt");
          // The lambda captures item, which in a C# foreach is a fresh variable per iteration, so
          // each row's button removes its own item.
          builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Remove(item)));
          builder.AddMarkupContent(38, "<i class=\"fa-regular fa-trash-can\"></i>");
          builder.CloseElement();
          builder.CloseElement();

          builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
      }

      builder.CloseElement();
    }

    /// <summary>
    /// Blazor renders once while this await is pending, with _items still null, and renders again
    /// after the load completes.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
      await GetItems();

      await base.OnInitializedAsync();
    }

    /// <summary>
    /// Deletes by ItemId and then refetches the whole list instead of dropping the row locally, so
    /// the table matches what the service now returns.
    /// </summary>
    private async Task Remove(ChecklistItemModel item)
    {
      await ChecklistService.DeleteAsync(item.ItemId);
      await GetItems();
    }

    private async Task AddCheckPointModal()
    {
      var options = new ModalOptions();

      // Shows ChecklistModal with an empty title and no parameters, then waits for it to close.
      // Only a non-cancelled result triggers a reload, so a cancelled modal leaves the list as it
      // was.
      var result = await ModalService.Show<ChecklistModal>("", new ModalParameters(), options).Result;
      if (!result.Cancelled)
      {
        await GetItems();
      }
    }

    /// <summary>
    /// ToList materializes the service's result, so each render can enumerate and sort it without
    /// calling the service again.
    /// </summary>
    private async Task GetItems()
    {
      _items = (await ChecklistService.GetAllAsync()).ToList();
    }
  }
}
