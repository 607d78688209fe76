/*
 * On initialization, reads the current user from the authentication state provider and evaluates
 * the "ProfileComplete" authorization policy for that user.
 */
using Blazor.AnchorLink;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.Search;
using System.Security.Claims;

namespace Fenrerix.Client.Pages;

[Route("/")]
public partial class Index
{
    [Inject]
    private IAuthorizationService AuthorizationService { get; set; }

    [Inject]
    private AuthenticationStateProvider AuthenticationStateProvider { get; set; }

    protected override async Task OnInitializedAsync()
    {
        var result = await AuthenticationStateProvider.GetAuthenticationStateAsync();
        var user = result.User;

        // The policy name must match a policy registered with the authorization services,
        // otherwise AuthorizeAsync throws.
        var authRes = await AuthorizationService.AuthorizeAsync(user, "ProfileComplete");

    }
}
