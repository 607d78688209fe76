/*
 * Confirms an invitation when the page loads and shows the outcome as a card. OnInitializedAsync
 * passes the Cvr and Token query values to the invitation service. On success it stores the
 * returned invitation and a case-list URL; on a SytenexClientException it stores the exception
 * message instead. BuildRenderTree reads these three fields to choose what to show: an error card,
 * nothing while the call is pending, or a confirmation card with the company name, the roles and
 * links to the case list.
 */
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Fenrerix.Client.Services;
using Fenrerix.Models;


namespace Fenrerix.Client.Pages;



[Authorize]
[Route("/invitationer")]
public class InvitationConfirmPage : ComponentBase {
    [Inject]
    private IInvitationService InvitationService { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; }

    /// <summary>
    /// Bound from the "token" query-string value and passed unchanged as the second argument to
    /// ConfirmInvitation.
    /// </summary>
    [Parameter, SupplyParameterFromQuery(Name = "token")]
    public string Token { get; set; } = null!;

    [Parameter, SupplyParameterFromQuery(Name = "cvr")]
    public string Cvr { get; set; } = null!;

    /// <summary>
    /// Set only when ConfirmInvitation throws SytenexClientException; when non-null it takes
    /// priority over every other render path.
    /// </summary>
    private string _errorMsg { get; set; }
    /// <summary>
    /// Assigned only after ConfirmInvitation returns without throwing, so BuildRenderTree uses it
    /// as the signal that _invitation holds a result.
    /// </summary>
    private string _caseFileUrl { get; set; }
    private InvitationModel _invitation { get; set; }

    /// <summary>
    /// The error and success layouts use separate sequence numbers (0–9 and 10–41), so the
    /// renderer's diff never matches elements from one layout against the other when the page
    /// switches.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        if (_errorMsg != null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container my-4");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card mb-3");
            builder.AddMarkupContent(4, "<h4 class=\"card-header bg-warning\">Ugyldig invitation</h4>\r\n            ");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "card-body");
            builder.OpenElement(7, "p");
            builder.AddAttribute(8, "class", "card-text");
            builder.AddContent(9, _errorMsg);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        // Blazor renders once before the awaited call in OnInitializedAsync completes, while both
        // fields are still null, so the page is empty until the next render.
        if (_caseFileUrl == null)
        {
            return;
        }

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "container my-4");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "card");
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "card-body");
        builder.AddMarkupContent(16, "<div class=\"d-flex justify-content-between\"><h4 class=\"card-title\">Du er nu tilknyttet som tredjepartsaktør</h4></div>\r\n                ");

        builder.OpenElement(17, "p");
        builder.AddMarkupContent(18, "\r\n                    Du er nu tilknyttet som tredjepartsaktør for ");
        builder.OpenElement(19, "bold");
        builder.AddContent(20, _invitation.CompanyName);
        builder.CloseElement();
        builder.AddMarkupContent(21, " som:\r\n\r\n");
        // An empty role list still produces a one-item list with a fixed placeholder entry rather
        // than an empty ul.
        if (_invitation.Roles.Any())
        {
            builder.OpenElement(22, "ul");
            // Every li reuses sequence numbers 23 and 24 and has no key, so the renderer matches
            // list items by position.
            foreach (RoleModel role in _invitation.Roles)
            {
                builder.OpenElement(23, "li");
                builder.AddContent(24, role.DisplayName);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(25, "<ul><li>Ingen roller tildelt</li></ul>");
        }
        builder.CloseElement();
        builder.AddMarkupContent(26, "\r\n                ");

        builder.OpenElement(27, "p");
        builder.AddMarkupContent(28, "\r\n                    Gå til sagslisten her:\r\n                    ");
        builder.OpenComponent<NavLink>(29);
        builder.AddComponentParameter(30, "class", "fw-bold mt-0");
        builder.AddComponentParameter(31, "href", "sager/");
        // The lambda reads _caseFileUrl when the fragment renders, so the link text is the
        // absolute case-list URL while href stays the relative "sager/".
        builder.AddAttribute(32, "ChildContent", (RenderFragment)(content => content.AddContent(33, _caseFileUrl)));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(34, "\r\n                ");

        builder.OpenElement(35, "p");
        builder.AddMarkupContent(36, "\r\n                    Visse roller kræver, at du enten genindlæser siden eller logger ud og ind igen i løsningen, før de vil træde i kraft.\r\n                    ");
        builder.OpenComponent<NavLink>(37);
        builder.AddComponentParameter(38, "class", "fw-bold mt-0");
        builder.AddComponentParameter(39, "href", "sager/");
        builder.AddAttribute(40, "ChildContent", (RenderFragment)(content => content.AddContent(41, _caseFileUrl)));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync() {
        try
        {
            // Exceptions of any other type are not caught here and propagate out of
            // initialization.
            _invitation = await InvitationService.ConfirmInvitation(Cvr, Token);

            // BaseUri ends with a slash, so a base URI ending in "/app/" gives a value ending in
            // "/app/sager".
            _caseFileUrl = NavigationManager.BaseUri + "sager";

        }
        catch (SytenexClientException ex)
        {
            _errorMsg = ex.Message;
        }
        await base.OnInitializedAsync();
    }
}
