/*
 * Renders a "Nulstil søgning" reset button. A click removes the whole query string from the
 * current URL by replacing the history entry with the bare path, then raises UpdateSearch so the
 * parent searches again with no filters, sorting or page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BlazorHistory;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Fenrerix.Client.Shared.Search
{
    public class SearchReset : ComponentBase
    {
        [Inject]
        private IJSRuntime JSRuntime { get; set; } = default!;
        [Inject]
        private IBlazorHistoryService BlazorHistoryService { get; set; } = default!;
        [Inject]
        private NavigationManager NavigationManager { get; set; } = default!;

        [Parameter(CaptureUnmatchedValues = true)]
        public IReadOnlyDictionary<string, dynamic>? AdditionalAttributes { get; set; }

        [Parameter, EditorRequired]
        public EventCallback UpdateSearch { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddMultipleAttributes(1, AdditionalAttributes);

            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "class", "btn btn-link px-0");
            builder.AddAttribute(4, "type", "reset");
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleReset));
            builder.AddMarkupContent(6, "Nulstil søgning");
            builder.CloseElement();

            builder.CloseElement();
        }

        private async Task HandleReset()
        {
            string currentUrl = await JSRuntime.InvokeAsync<string>("getCurrentURL"); // Window.Location.href
            Uri currentUri = new(currentUrl);
            string pageTitleFirst = await JSRuntime.InvokeAsync<string>("getCurrentPageTitle");
            await BlazorHistoryService.ReplaceState("", pageTitleFirst, currentUri.GetLeftPart(UriPartial.Path));
            await UpdateSearch.InvokeAsync();
        }
    }
}
