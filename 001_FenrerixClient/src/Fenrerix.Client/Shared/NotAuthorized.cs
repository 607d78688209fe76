/*
 * Renders a warning card titled Ingen adgang whose body depends on the authentication state.
 * AuthorizeView shows signed-in users a plain no-access message. Anonymous users see a login
 * prompt with a link that carries the current address as returnTo.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;

namespace Fenrerix.Client.Shared
{
    /// <summary>
    /// Shown by MainLayout's ErrorBoundary when an API call answers 401 or 403.
    /// A user who is not logged in is offered the login link, the same way as in the header.
    /// </summary>
    public class NotAuthorized : ComponentBase
    {
        [Inject]
        private NavigationManager _navigationManager { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container my-4");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card mb-3");
            builder.AddMarkupContent(4, "<h4 class=\"card-header bg-warning\">Ingen adgang</h4>");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "card-body");
            builder.OpenComponent<AuthorizeView>(7);
            // AuthorizeView sets no policy or roles, so any authenticated user lands in this
            // branch; the context argument is not used.
            builder.AddAttribute(8, "Authorized", (RenderFragment<AuthenticationState>)(context => authorized =>
            {
                authorized.AddMarkupContent(9, "<p class=\"card-text\">Du har ikke adgang til den side eller de oplysninger, du efterspørger.</p>");
            }));
            builder.AddAttribute(10, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => login =>
            {
                login.AddMarkupContent(11, "<p class=\"card-text\">Du skal være logget ind for at se denne side.</p>");
                login.OpenElement(12, "a");
                // EscapeDataString encodes the whole current address, including its own query
                // string, so it survives as a single returnTo value.
                login.AddAttribute(13, "href", "/Authentication/Login?returnTo=" + Uri.EscapeDataString(_navigationManager.Uri));
                login.AddAttribute(14, "class", "btn btn-primary");
                login.AddMarkupContent(15, "<i class=\"fad fa-sign-in\"></i> log ind");
                login.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
