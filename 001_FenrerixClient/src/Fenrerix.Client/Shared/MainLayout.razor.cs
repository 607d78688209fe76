/*
 * Builds the outer page layout directly with RenderTreeBuilder: a page title, then an
 * ErrorBoundary around a column that holds an optional announcement banner, a header whose links
 * depend on login and roles, the routed page body and a static footer. OnInitializedAsync reads
 * the dismissal flag from session storage and, when the JavaScript function getOnlineStatus
 * returns true, loads the active operation announcements. The banner shows only when some were
 * loaded and the flag is false. Clicking Ok sets the flag in memory and in session storage.
 * PendingErrorService and the ErrorBoundary decide whether the body or an error view is shown, and
 * OnParametersSet and OnAfterRender reset them again.
 */
using Blazored.SessionStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared.Notification;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using System.Net;
using System.Net.Http;

namespace Fenrerix.Client.Shared;

public class MainLayout : LayoutComponentBase
{
    /// <summary>
    /// Written on the elements built here and also repeated literally inside the markup strings
    /// below, so changing it means changing every occurrence or the two kinds of element stop
    /// carrying the same attribute.
    /// </summary>
    private const string ScopeAttribute = "b-6wt93lqifg";

    [Inject]
    private IJSRuntime JsRuntime { get; set; }

    [Inject]
    private IAuthenticationService _authenticationService { get; set; }

    [Inject]
    private ISessionStorageService SessionStorageService { get; set; }

    [Inject]
    private IOperationAnnouncementService OperationAnnouncementService { get; set; }

    [Inject]
    private PendingErrorService _pendingErrorService { get; set; }

    [Inject]
    private NavigationManager _navigationManager { get; set; }

    /// <summary>
    /// Starts empty, so the render made while OnInitializedAsync is still awaiting shows no banner.
    /// It also stays empty when offline.
    /// </summary>
    private IList<OperationAnnouncementModel> _operationAnnouncements = new List<OperationAnnouncementModel>();

    /// <summary>
    /// Captured through AddComponentReferenceCapture when the tree is built. It is null before
    /// that, which is why OnParametersSet calls Recover through a null-conditional.
    /// </summary>
    private ErrorBoundary? errorBoundary;
    /// <summary>
    /// True once the banner was dismissed in this browser session. It is loaded from session
    /// storage in OnInitializedAsync.
    /// </summary>
    private bool _dismissed;


    /// <summary>
    /// Sequence numbers are fixed literals that Blazor's diffing uses to match frames between
    /// renders. The loop below reuses the numbers 23 to 34 on every iteration, and any new frame
    /// needs its own unused literal rather than a computed one.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Fenrerix")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n");

        builder.OpenComponent<ErrorBoundary>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(6, "div");
            content.AddAttribute(7, "class", "d-flex flex-column h-100 p-0 m-0");
            content.AddAttribute(8, ScopeAttribute);

            // Both conditions must hold. Because _dismissed is restored from session storage, a
            // dismissed banner stays hidden after reloads in the same session even while
            // announcements remain active.
            if (_operationAnnouncements.Any() && !_dismissed)
            {
                // Sorted by start time, then by end time. For example, of two announcements
                // starting at the same moment, the one ending first is listed on top.
                var orderedAnnouncements = _operationAnnouncements
                    .OrderBy(x => x.ActiveFrom)
                    .ThenBy(x => x.ActiveTo)
                    .ToList();

                content.OpenElement(9, "div");
                content.AddAttribute(10, "class", "banner");
                content.AddAttribute(11, ScopeAttribute);
                content.OpenElement(12, "div");
                content.AddAttribute(13, "class", "banner-content container");
                content.AddAttribute(14, ScopeAttribute);
                content.OpenElement(15, "div");
                content.AddAttribute(16, "class", "row");
                content.AddAttribute(17, ScopeAttribute);
                content.OpenElement(18, "div");
                content.AddAttribute(19, "class", "col");
                content.AddAttribute(20, ScopeAttribute);
                content.OpenElement(21, "ul");
                content.AddAttribute(22, ScopeAttribute);

                foreach (var announcement in orderedAnnouncements)
                {
                    content.OpenElement(23, "li");
                    content.AddAttribute(24, ScopeAttribute);
                    content.OpenElement(25, "div");
                    content.AddAttribute(26, ScopeAttribute);
                    content.OpenElement(27, "h5");
                    content.AddAttribute(28, ScopeAttribute);
                    content.AddContent(29, announcement.Title);
                    content.CloseElement();
                    content.AddMarkupContent(30, "\r\n                                                ");
                    content.OpenElement(31, "p");
                    content.AddAttribute(32, ScopeAttribute);
                    content.AddContent(33, announcement.Message);
                    content.CloseElement();
                    content.CloseElement();
                    content.CloseElement();

                    // Adds a horizontal rule between items but not after the final one. Any item
                    // whose Id equals the last item's Id also gets no rule.
                    if (announcement.Id != orderedAnnouncements.Last().Id)
                    {
                        content.AddMarkupContent(34, "<hr b-6wt93lqifg>");
                    }
                }

                content.CloseElement();
                content.CloseElement();
                content.AddMarkupContent(35, "\r\n                            ");
                content.OpenElement(36, "div");
                content.AddAttribute(37, "class", "col-auto col d-flex");
                content.AddAttribute(38, ScopeAttribute);
                content.OpenElement(39, "button");
                content.AddAttribute(40, "class", "btn btn-primary align-self-end");
                // The EventCallback is created with this layout as receiver, so the layout
                // re-renders once DismissOperationAnnouncements runs and the banner disappears.
                content.AddAttribute<MouseEventArgs>(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DismissOperationAnnouncements));
                content.AddAttribute(42, ScopeAttribute);
                content.AddContent(43, "Ok");
                content.CloseElement();
                // These four closes end, in order, the button's column, the row, the container and
                // the banner.
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
            }

            content.OpenElement(44, "header");
            content.AddAttribute(45, "class", "d-flex py-0 justify-content-between align-items-center");
            content.AddAttribute(46, ScopeAttribute);
            content.AddMarkupContent(47, "<div class=\"fs-2\" b-6wt93lqifg><a href=\"/\" b-6wt93lqifg><img src=\"images/FenreRix.svg\" height=\"20\" class=\"ps-2 m-1\" alt=\"logo\" b-6wt93lqifg></a></div>\r\n                ");
            content.OpenElement(48, "div");
            content.AddAttribute(49, "class", "nav-buttons d-flex flex-row align-items-center gap-3 fs-6");
            content.AddAttribute(50, ScopeAttribute);

            // With no Roles or Policy, this AuthorizeView shows its content to any authenticated
            // user and nothing to anyone else.
            content.OpenComponent<AuthorizeView>(51);
            content.AddAttribute(52, "ChildContent", (RenderFragment<AuthenticationState>)(context => cases =>
            {
                cases.AddMarkupContent(53, "<a href=\"/sager\" b-6wt93lqifg><i class=\"fa-regular fa-cabinet-filing d-xl-none\" data-bs-toggle=\"tooltip\" title=\"sager\" b-6wt93lqifg></i><span class=\"d-none d-xl-inline\" b-6wt93lqifg> sager</span></a>\r\n                        <i class=\"fa-solid fa-pipe\" b-6wt93lqifg></i>");
            }));
            content.CloseComponent();
            content.AddMarkupContent(54, "\r\n\r\n                    ");

            content.OpenComponent<AuthorizeView>(55);
            // Roles is a comma-separated list, and membership in any one of the three roles is
            // enough to see the administration link.
            content.AddComponentParameter(56, "Roles", "SystemAdministrator,Supervisor,LocalAdministrator");
            content.AddAttribute(57, "ChildContent", (RenderFragment<AuthenticationState>)(context => admin =>
            {
                admin.AddMarkupContent(58, "<a href=\"/admin\" b-6wt93lqifg><i class=\"fa-regular fa-wrench d-xl-none\" data-bs-toggle=\"tooltip\" title=\"administration\" b-6wt93lqifg></i><span class=\"d-none d-xl-inline\" b-6wt93lqifg> administration</span></a>\r\n                        <i class=\"fa-solid fa-pipe\" b-6wt93lqifg></i>");
            }));
            content.CloseComponent();
            content.AddMarkupContent(59, "\r\n\r\n                    ");

            // Notifications are shown only to authenticated users.
            content.OpenComponent<AuthorizeView>(60);
            content.AddAttribute(61, "ChildContent", (RenderFragment<AuthenticationState>)(context => notifications =>
            {
                notifications.OpenComponent<NotificationComponent>(62);
                notifications.CloseComponent();
                notifications.AddMarkupContent(63, "\r\n                        <i class=\"fa-solid fa-pipe\" b-6wt93lqifg></i>");
            }));
            content.CloseComponent();
            content.AddMarkupContent(64, "\r\n\r\n                    ");

            // This AuthorizeView covers all three states. Authorized shows the user menu,
            // NotAuthorized shows a login link, and Authorizing shows a placeholder while the
            // state is resolved.
            content.OpenComponent<AuthorizeView>(65);
            content.AddAttribute(66, "Authorized", (RenderFragment<AuthenticationState>)(context => user =>
            {
                user.OpenElement(67, "div");
                user.AddAttribute(68, "class", "dropdown");
                user.AddAttribute(69, ScopeAttribute);
                user.OpenElement(70, "button");
                user.AddAttribute(71, "class", "btn btn-small no-border dropdown-toggle d-flex flex-row align-items-center");
                user.AddAttribute(72, "type", "button");
                user.AddAttribute(73, "id", "dropdownMenuButton1");
                user.AddAttribute(74, "data-bs-toggle", "dropdown");
                user.AddAttribute(75, "aria-expanded", "false");
                user.AddAttribute(76, ScopeAttribute);
                user.OpenElement(77, "span");
                user.AddAttribute(78, ScopeAttribute);
                user.AddMarkupContent(79, "<i class=\"fa-regular fa-user-large d-xl-none\" title=\"bruger\" b-6wt93lqifg></i>\r\n\r\n                                        ");
                user.OpenElement(80, "span");
                user.AddAttribute(81, "class", "d-none d-lg-inline");
                user.AddAttribute(82, ScopeAttribute);
                user.OpenElement(83, "span");
                user.AddAttribute(84, ScopeAttribute);
                user.AddContent(85, context.User.Identity?.Name);
                user.CloseElement();

                // With no claim of this type, organisationName is null and both places that show
                // it are skipped. More than one such claim makes SingleOrDefault throw, and the
                // surrounding ErrorBoundary then shows the generic error view.
                var organisationName = context.User.Claims.ToList()
                    .SingleOrDefault(x => x.Type == "https://data.gov.dk/model/core/eid/professional/orgName")?.Value;

                if (organisationName != null)
                {
                    user.OpenElement(86, "span");
                    user.AddAttribute(87, ScopeAttribute);
                    user.AddContent(88, ", ");
                    user.AddContent(89, organisationName);
                    user.CloseElement();
                }

                user.CloseElement();
                user.CloseElement();
                user.CloseElement();
                user.AddMarkupContent(90, "\r\n                                ");
                user.OpenElement(91, "ul");
                user.AddAttribute(92, "class", "dropdown-menu dropdown-menu-end");
                user.AddAttribute(93, "aria-labelledby", "dropdownMenuButton1");
                user.AddAttribute(94, ScopeAttribute);
                user.OpenElement(95, "li");
                // Shown only below the lg breakpoint, where the name and organisation inside the
                // toggle button are hidden by d-none d-lg-inline, so the same details stay visible
                // on small screens.
                user.AddAttribute(96, "class", "dropdown-item-text d-flex flex-column text-secondary d-lg-none");
                user.AddAttribute(97, ScopeAttribute);
                user.OpenElement(98, "div");
                user.AddAttribute(99, ScopeAttribute);
                user.AddContent(100, context.User.Identity?.Name);
                user.CloseElement();

                if (organisationName != null)
                {
                    user.OpenElement(101, "div");
                    user.AddAttribute(102, ScopeAttribute);
                    user.AddContent(103, organisationName);
                    user.CloseElement();
                }

                user.CloseElement();
                user.AddMarkupContent(104, "\r\n                                    ");
                user.OpenElement(105, "li");
                user.AddAttribute(106, ScopeAttribute);
                user.AddMarkupContent(107, "<a class=\"dropdown-item\" href=\"/minside\" b-6wt93lqifg><i class=\"fa-regular fa-user\" b-6wt93lqifg></i><span b-6wt93lqifg> Min side</span></a>\r\n                                        ");
                user.OpenElement(108, "a");
                user.AddAttribute(109, "class", "dropdown-item");
                user.AddAttribute(110, "href", "/Authentication/logout");
                // Tells the authentication service to stop checking for a token when the logout
                // link is clicked, while the browser follows the href to the logout endpoint.
                user.AddAttribute(111, "onclick", (Action)(() => _authenticationService.StopCheckingForToken()));
                user.AddAttribute(112, ScopeAttribute);
                user.AddMarkupContent(113, "<i class=\"fa-regular fa-sign-out\" b-6wt93lqifg></i>");
                user.AddMarkupContent(114, "<span b-6wt93lqifg> Log ud</span>");
                user.CloseElement();
                user.CloseElement();
                user.CloseElement();
                user.CloseElement();
            }));
            content.AddAttribute(115, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => login =>
            {
                login.OpenElement(116, "a");
                // The whole current URI is escaped so that its slashes, query string and
                // ampersands arrive as one parameter value. For example, '?' becomes %3F and '/'
                // becomes %2F.
                login.AddAttribute(117, "href", "/Authentication/Login?returnTo=" + Uri.EscapeDataString(_navigationManager.Uri));
                login.AddAttribute(118, "class", "pe-2");
                login.AddAttribute(119, ScopeAttribute);
                login.AddMarkupContent(120, "<i class=\"fad fa-sign-in\" b-6wt93lqifg></i> log ind");
                login.CloseElement();
            }));
            content.AddAttribute(121, "Authorizing", (RenderFragment)(authorizing =>
            {
                authorizing.AddMarkupContent(122, "<div class=\"px-2\" b-6wt93lqifg>...</div>");
            }));
            content.CloseComponent();

            content.CloseElement();
            content.CloseElement();
            content.AddMarkupContent(123, "\r\n\r\n            ");

            content.OpenElement(124, "main");
            content.AddAttribute(125, "class", "flex-grow-1");
            content.AddAttribute(126, ScopeAttribute);
            // A pending error replaces the page body with the Error component. OnAfterRender
            // clears it after any render except the first, so a later re-render shows Body again.
            if (_pendingErrorService.PendingError != null)
            {
                content.OpenComponent<Error>(127);
                content.CloseComponent();
            }
            else
            {
                content.AddContent(128, Body);
            }
            content.CloseElement();
            content.AddMarkupContent(129, "\r\n\r\n            ");

            content.AddMarkupContent(130, "<footer class=\"container-fluid\" b-6wt93lqifg><div class=\"front-page-container my-2\" b-6wt93lqifg><div class=\"parent gap-4\" b-6wt93lqifg><div class=\"child m-3\" b-6wt93lqifg><div b-6wt93lqifg>Eksempelorganisationen</div>\r\n                            <div b-6wt93lqifg>Eksempelvej 1</div>\r\n                            <div b-6wt93lqifg>1234 Eksempelby</div></div>\r\n                        <div class=\"child m-3\" b-6wt93lqifg><div b-6wt93lqifg><a href=\"https://council.example\" target=\"_blank\" b-6wt93lqifg>council.example</a></div>\r\n                            <div b-6wt93lqifg>Tlf: <a href=\"tel:00000000\" b-6wt93lqifg>00 00 00 00</a></div>\r\n                            <div b-6wt93lqifg>Mail: <a href=\"mailto:kontakt@council.example\" b-6wt93lqifg>kontakt@council.example</a></div>\r\n                            <div b-6wt93lqifg>EAN: 0000 0000 00000</div></div>\r\n                        <div class=\"child m-3\" b-6wt93lqifg><div b-6wt93lqifg><a href=\"https://council.example/regler-viden-og-vejledning/typiske-spoergsmaal-om-naturskader/\" target=\"_blank\" b-6wt93lqifg>Ofte stillede spørgsmål på council.example</a></div>\r\n                            <div b-6wt93lqifg><a href=\"https://council.example/menu/privatlivspolitik\" target=\"_blank\" b-6wt93lqifg>Privatlivspolitik</a></div>\r\n                            <div b-6wt93lqifg><a href=\"https://www.was.digst.dk/fenrerix-dk\" target=\"_blank\" b-6wt93lqifg>Tilgængelighedserklæring</a></div></div></div></div></footer>");
            content.CloseElement();
        }));
        // Used once the ErrorBoundary has caught an exception. It renders the error view through
        // LayoutView with MainLayout as layout, so the error page keeps the header and footer.
        builder.AddAttribute(131, "ErrorContent", (RenderFragment<Exception>)(exception => errorContent =>
        {
            errorContent.OpenComponent<LayoutView>(132);
            errorContent.AddComponentParameter(133, "Layout", typeof(MainLayout));
            errorContent.AddAttribute(134, "ChildContent", (RenderFragment)(errorView =>
            {
                // Unauthorized (401) and Forbidden (403) both map to NotAuthorized, and NotFound
                // (404) maps to NotFound. Every other exception, including other HTTP statuses,
                // maps to Error.
                if (exception is HttpRequestException { StatusCode: HttpStatusCode.Unauthorized })
                {
                    errorView.OpenComponent<NotAuthorized>(135);
                    errorView.CloseComponent();
                }
                else if (exception is HttpRequestException { StatusCode: HttpStatusCode.Forbidden })
                {
                    errorView.OpenComponent<NotAuthorized>(136);
                    errorView.CloseComponent();
                }
                else if (exception is HttpRequestException { StatusCode: HttpStatusCode.NotFound })
                {
                    errorView.OpenComponent<NotFound>(137);
                    errorView.CloseComponent();
                }
                else
                {
                    errorView.OpenComponent<Error>(138);
                    errorView.CloseComponent();
                }
            }));
            errorContent.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(139, value => errorBoundary = (ErrorBoundary)value);
        builder.CloseComponent();
    }


    protected override void OnAfterRender(bool firstRender)
    {
        base.OnAfterRender(firstRender);

        // On page navigation (not first render), we need to reset the error
        if (!firstRender)
        {
            // Clearing the error does not itself re-render; the change takes effect on the next
            // render.
            _pendingErrorService.PendingError = null;
        }
    }


    protected override void OnParametersSet()
    {
        base.OnParametersSet();
        // The layout receives parameters again when the router supplies a new Body. Recover then
        // drops a caught exception so the new page renders instead of the error content.
        errorBoundary?.Recover();
    }


    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        // For a key that was never set, the nullable read yields null, which ?? turns into false,
        // meaning the banner has not been dismissed.
        _dismissed = (await SessionStorageService.GetItemAsync<bool?>("DismissedOperationAnnouncements")) ?? false;

        // When the JavaScript function returns false, no request is made and the list keeps its
        // initial empty value.
        if (await JsRuntime.InvokeAsync<bool>("getOnlineStatus"))
        {
            //If an api call goes bad, i.e. internalservererror 500 then no announcements are shown
            try
            {
                _operationAnnouncements = (await OperationAnnouncementService.GetActiveAsync()).ToList();
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
            {
                _operationAnnouncements = new List<OperationAnnouncementModel>();
            }
        }
    }

    private async Task DismissOperationAnnouncements()
    {
        // The flag is set in memory before the await, then persisted under the same key that
        // OnInitializedAsync reads, so later page loads in this session start dismissed.
        _dismissed = true;
        await SessionStorageService.SetItemAsync("DismissedOperationAnnouncements", true);
    }
}
