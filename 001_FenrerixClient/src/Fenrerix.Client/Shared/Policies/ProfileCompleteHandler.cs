/*
 * Handles ProfileCompleteRequirement from claims. A user without a name identifier claim is left
 * unhandled. A user whose isprofilecomplete claim parses as true succeeds. Any other signed-in
 * user is sent to /minside without the requirement succeeding.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Services;

namespace Fenrerix.Client.Shared.Policies;

public class ProfileCompleteHandler : AuthorizationHandler<ProfileCompleteRequirement>
{
    private readonly NavigationManager _navigationManager;
    private readonly IUserService _userService;

    public ProfileCompleteHandler(NavigationManager navigationManager, IUserService userService)
    {
        _navigationManager = navigationManager;
        _userService = userService;
    }

    protected override async Task HandleRequirementAsync(AuthorizationHandlerContext context, ProfileCompleteRequirement requirement)
    {
        if (context.User.FindFirst(c => c.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier") is null)
        {
            await Task.CompletedTask;
            return;
        }

        var isProfileCompleteClaim = context.User.FindFirst(c => c.Type == "urn:fenrerix.isprofilecomplete")?.Value;

        // A missing, non-boolean or false claim all fall through to the redirect; Fail is never
        // called on the context.
        if (bool.TryParse(isProfileCompleteClaim, out var isProfileComplete) && isProfileComplete)
        {
            context.Succeed(requirement);
            return;
        }
        
        _navigationManager.NavigateTo("/minside", false);
    }
}
