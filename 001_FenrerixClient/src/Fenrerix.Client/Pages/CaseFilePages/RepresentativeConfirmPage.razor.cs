/*
 * Confirms an invitation to act as representative on a case file, then shows either a confirmation
 * or the reason it failed. OnInitializedAsync sends the case file number from the route and the
 * token from the query string to the representative service. Success sets _caseUrl, and a
 * SytenexClientException sets _errorMsg to its message. The render checks _errorMsg first and
 * _caseUrl second. It draws nothing while neither is set, such as before the confirmation call
 * returns.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Routing;
using Fenrerix.Client.Services;

namespace Fenrerix.Client.Pages.CaseFilePages;

[Authorize]
[Layout(typeof(CaseFileLayout))]
[Route("/sager/{CaseFileNumber}/repraesentant")]
public class RepresentativeConfirmPage : ComponentBase
{
    [Inject]
    private NavigationManager NavigationManager { get; set; }

    [Inject]
    private IRepresentativeService RepresentativeService { get; set; }

    /// <summary>
    /// Null unless ConfirmInvitation threw a SytenexClientException; when set, it takes priority
    /// over _caseUrl in the render.
    /// </summary>
    private string _errorMsg { get; set; }
    /// <summary>
    /// Set only after ConfirmInvitation returns without throwing. It is the base URI followed by
    /// sager/ and the case file number, so for case 123 it ends in sager/123.
    /// </summary>
    private string _caseUrl {  get; set; }

    [Parameter]
    [SupplyParameterFromQuery(Name = "token")]
    public string Token { get; set; }

    [Parameter]
    public string CaseFileNumber { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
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
            // Returning here ensures the success card never renders alongside the error card.
            return;
        }

        if (_caseUrl != null)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "container my-4");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "card");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "card-body");
            builder.AddMarkupContent(16, "<div class=\"d-flex justify-content-between\"><h4 class=\"card-title\">Du er nu tilknyttet som repræsentant</h4></div>\r\n                ");
            builder.OpenElement(17, "p");
            builder.AddMarkupContent(18, "\r\n                    Du er nu tilknyttet som repræsentant for skadelidte i sag ");
            builder.OpenElement(19, "b");
            builder.AddContent(20, CaseFileNumber);
            builder.CloseElement();
            builder.AddMarkupContent(21, " og vil have samme rettigheder som skadelidte.\r\n                ");
            builder.CloseElement();
            builder.AddMarkupContent(22, "\r\n                ");
            builder.OpenElement(23, "p");
            builder.AddMarkupContent(24, "\r\n                    Gå til sagen her:\r\n                    ");
            builder.OpenComponent<NavLink>(25);
            builder.AddComponentParameter(26, "class", "fw-bold mt-0");
            // The link target is relative (sager/ plus the case number) and resolves against the
            // base URI, while the visible text is the absolute _caseUrl.
            builder.AddComponentParameter(27, "href", "sager/" + CaseFileNumber);
            builder.AddAttribute(28, "ChildContent", (RenderFragment)(link => link.AddContent(29, _caseUrl)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
    
    protected override async Task OnInitializedAsync()
    {
        try
        {
            // Only SytenexClientException is turned into a message; any other exception leaves
            // this method with neither field set.
            await RepresentativeService.ConfirmInvitation(CaseFileNumber, Token);
            _caseUrl = NavigationManager.BaseUri + "sager/" + CaseFileNumber;
        }
        catch (SytenexClientException NSBex)
        {
            _errorMsg = NSBex.Message;
        }

        await base.OnInitializedAsync();
    }
}
