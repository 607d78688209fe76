/*
 * Renders a sort-field dropdown and a direction toggle button whose state lives in the "sorter"
 * and "faldende" query parameters. The parent passes in the current field and direction.
 * OnParametersSet fills in whichever is missing from the first entry of OrderByOptions before
 * rendering reads them. Choosing a field, or flipping the direction, rewrites the current history
 * entry's query string and then raises UpdateSearch, so the parent searches again from the URL.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Blazored.SessionStorage;
using BlazorHistory;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Fenrerix.Client.Shared.Search
{
    public class OrderBySelector : ComponentBase
    {
        /// <summary>
        /// Public so other code can read the same query keys that this component writes.
        /// </summary>
        public const string OrderByQueryParameter = "sorter";
        public const string OrderDescQueryParameter = "faldende";

        private const string ScopeAttribute = "b-3nc88t1mag";

        [Inject]
        private IJSRuntime JSRuntime { get; set; } = default!;
        [Inject]
        private IBlazorHistoryService BlazorHistoryService { get; set; } = default!;
        [Inject]
        private NavigationManager NavigationManager { get; set; } = default!;

        [Parameter]
        public bool? SelectedOrderDesc { get; set; }
        [Parameter]
        public List<OrderByOption> OrderByOptions { get; set; } = default!;
        [Parameter]
        public OrderByOption? SelectedOrderByOption { get; set; } = default!;
        /// <summary>
        /// Collects any unmatched attributes given to the component and spreads them onto the outer
        /// div.
        /// </summary>
        [Parameter(CaptureUnmatchedValues = true)]
        public IReadOnlyDictionary<string, dynamic>? AdditionalAttributes { get; set; }
        [Parameter, EditorRequired]
        public EventCallback UpdateSearch { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddMultipleAttributes(1, AdditionalAttributes);
            builder.AddAttribute(2, ScopeAttribute);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "d-flex flex-row justify-content-end");
            builder.AddAttribute(5, ScopeAttribute);

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "d-flex");
            builder.AddAttribute(8, ScopeAttribute);

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "dropdown d-flex align-content-center");
            builder.AddAttribute(11, ScopeAttribute);

            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "class", "border-0 dropdown-toggle bg-transparent");
            builder.AddAttribute(14, "type", "button");
            builder.AddAttribute(15, "id", "dropdownMenuButton");
            builder.AddAttribute(16, "data-bs-toggle", "dropdown");
            builder.AddAttribute(17, "aria-expanded", "false");
            // This needs SelectedOrderByOption to be set, either by the parent or by
            // OnParametersSet from a non-empty OrderByOptions; if both are missing, reading Text
            // here throws.
            builder.AddAttribute(18, "value", SelectedOrderByOption!.Text);
            builder.AddAttribute(19, "aria-label", "valgt sortering");
            builder.AddAttribute(20, ScopeAttribute);
            builder.AddContent(21, SelectedOrderByOption.Text);
            builder.CloseElement();

            builder.AddMarkupContent(22, "\r\n                ");

            builder.OpenElement(23, "ul");
            builder.AddAttribute(24, "class", "dropdown-menu dropdown-menu-lg-end");
            builder.AddAttribute(25, "aria-labelledby", "dropdownMenuButton");
            builder.AddAttribute(26, ScopeAttribute);
            // Each menu entry captures its own option; clicking it calls
            // HandleChange(OrderByOption).
            foreach (var item in OrderByOptions)
            {
                builder.OpenElement(27, "li");
                builder.AddAttribute(28, ScopeAttribute);
                builder.OpenElement(29, "span");
                builder.AddAttribute(30, "class", "dropdown-item");
                builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleChange(item)));
                builder.AddAttribute(32, ScopeAttribute);
                builder.AddContent(33, item.Text);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();

            // A null direction counts as ascending. The button shows the current direction, and
            // clicking it switches to the opposite one.
            if (SelectedOrderDesc ?? false)
            {
                builder.OpenElement(34, "button");
                builder.AddAttribute(35, "class", "btn px-2");
                builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleChange(false)));
                builder.AddAttribute(37, ScopeAttribute);
                builder.AddMarkupContent(38, "<i aria-hidden=\"true\" class=\"fa fa-arrow-down-wide-short\" b-3nc88t1mag></i>\r\n                    ");
                builder.AddMarkupContent(39, "<span class=\"sr-only\" b-3nc88t1mag> Sorterer faldende. Skift sortering.</span>");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(40, "button");
                builder.AddAttribute(41, "class", "btn px-2");
                builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleChange(true)));
                builder.AddAttribute(43, ScopeAttribute);
                builder.AddMarkupContent(44, "<i aria-hidden=\"true\" class=\"fa fa-arrow-up-short-wide\" b-3nc88t1mag></i>\r\n                    ");
                builder.AddMarkupContent(45, "<span class=\"sr-only\" b-3nc88t1mag>Sorterer stigende. Skift sortering.</span>");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The ??= operator keeps values the parent supplied. Only missing values are taken from
        /// the first option, and First throws when the list is empty. The default direction always
        /// comes from the first option, even when the parent chose a different one. For example,
        /// with no selection and options [A with DefaultOrderDesc true, B], A is selected and
        /// sorted descending.
        /// </summary>
        protected override void OnParametersSet()
        {
            SelectedOrderByOption ??= OrderByOptions?.First();
            SelectedOrderDesc ??= OrderByOptions?.First().DefaultOrderDesc;
        }

        /// <summary>
        /// Writes the chosen field and resets the direction to that field's own default, looked up
        /// in OrderByOptions by Value. It also removes "side" so paging restarts. The option comes
        /// from a click on the list, so Find locates it.
        /// </summary>
        private async Task HandleChange(OrderByOption option)
        {
            string currentUrl = await JSRuntime.InvokeAsync<string>("getCurrentURL"); // Window.Location.href
            string pageTitleFirst = await JSRuntime.InvokeAsync<string>("getCurrentPageTitle");
            string newUrl = NavigationManager.GetUriWithQueryParameters(currentUrl,
                new Dictionary<string, object?>
                {
                    { OrderByQueryParameter, option.Value },
                    { OrderDescQueryParameter, OrderByOptions.Find(x => x.Value == option.Value)!.DefaultOrderDesc },
                    { "side", null }
                });
            await BlazorHistoryService.ReplaceState("", pageTitleFirst, newUrl);
            await UpdateSearch.InvokeAsync();
        }

        /// <summary>
        /// Rewrites only "faldende"; the sort field and every other parameter, "side" included,
        /// stay as they are.
        /// </summary>
        private async Task HandleChange(bool descending)
        {
            string currentUrl = await JSRuntime.InvokeAsync<string>("getCurrentURL"); // Window.Location.href
            string pageTitleFirst = await JSRuntime.InvokeAsync<string>("getCurrentPageTitle");
            string newUrl = NavigationManager.GetUriWithQueryParameters(currentUrl,
                new Dictionary<string, object?> {{OrderDescQueryParameter, descending}});
            await BlazorHistoryService.ReplaceState("", pageTitleFirst, newUrl);
            await UpdateSearch.InvokeAsync();
        }
    }
}
