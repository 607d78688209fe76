/*
 * Renders a fixed error card with advice to reload the page and a link to the front page. Its
 * header shows the pending message from the injected PendingErrorService.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Services;

namespace Fenrerix.Client.Shared
{
    /// <summary>
    /// Shown by MainLayout instead of the page when an error is pending or the ErrorBoundary caught an exception.
    /// </summary>
    public class Error : ComponentBase
    {
        [Inject]
        private PendingErrorService _pendingErrorService { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container my-4");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card mb-3");
            builder.OpenElement(4, "h4");
            builder.AddAttribute(5, "class", "card-header bg-danger text-white");
            // A null PendingError falls back to the generic Danish message.
            builder.AddContent(6, _pendingErrorService.PendingError ?? "Der er sket en fejl");
            builder.CloseElement();
            // The reload advice and the front page link are static markup and do not depend on the
            // error.
            builder.AddMarkupContent(7, "<div class=\"card-body\"><p class=\"card-text\">Prøv at genindlæse siden. Hvis fejlen fortsætter, så kontakt sekretariatet.</p>\r\n        <a href=\"/\" class=\"btn btn-primary\">Gå til forsiden</a></div>");
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
