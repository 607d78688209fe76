/*
 * Supplies Blazor's authentication state from the login state reported by the injected
 * authentication service. The result is cached in a field: the first GetAuthenticationStateAsync
 * call awaits the service's token-cookie check, and later calls return the cached state without
 * asking again. AuthenticationChanged events from the service overwrite the cache and push the new
 * state to subscribers. A null login state becomes an unauthenticated principal. Dispose removes
 * the event handler.
 */
using Microsoft.AspNetCore.Components.Authorization;
using Fenrerix.Shared;
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Fenrerix.Client.Services;

public class FenrerixAuthenticationStateProvider : AuthenticationStateProvider, IDisposable
{
    private readonly IAuthenticationService _authenticationService;
    /// <summary>
    /// Null until the first query or the first change event; after that it is never reset to null,
    /// so the cookie check runs at most once per lookup path.
    /// </summary>
    private AuthenticationState? _currentAuthenticationState;

    public FenrerixAuthenticationStateProvider(IAuthenticationService authenticationService)
    {
        _authenticationService = authenticationService;
        // The service holds a reference to this provider through this handler until Dispose
        // detaches it.
        _authenticationService.AuthenticationChanged += AuthenticationService_AuthenticationChanged;
    }

    private void AuthenticationService_AuthenticationChanged(object? sender, LoginState? loginState)
    {
        if (loginState is not null)
            _currentAuthenticationState = CreateAuthenticationState(loginState);
        else
            _currentAuthenticationState = CreateEmptyAuthenticationState();

        // The state is already computed, so it is wrapped in a completed task for the
        // notification.
        NotifyAuthenticationStateChanged(Task.FromResult(_currentAuthenticationState));
    }

    public override async Task<AuthenticationState> GetAuthenticationStateAsync()
    { 
        if (_currentAuthenticationState == null)
        {
            // Only reached while nothing is cached yet.
            var loginState = await _authenticationService.CheckForTokenCookieAndNotifyAsync();
            if (loginState is not null)
                _currentAuthenticationState = CreateAuthenticationState(loginState);
            else
                _currentAuthenticationState = CreateEmptyAuthenticationState();
        }

        return _currentAuthenticationState;
    }

    public void Dispose()
    {
        _authenticationService.AuthenticationChanged -= AuthenticationService_AuthenticationChanged;
    }

    private static AuthenticationState CreateAuthenticationState(LoginState loginState)
    {
        var claims = new List<Claim>();
        foreach (var role in loginState.Roles)
        {
            claims.Add(new Claim(ClaimTypes.Role, role));
        }
        claims.Add(new Claim(ClaimTypes.Name, loginState.UserName));
        if (loginState.OrganizationName != null) claims.Add(new Claim("https://data.gov.dk/model/core/eid/professional/orgName", loginState.OrganizationName));
        // The "D" format writes the Guid as 32 hex digits in hyphen-separated groups.
        if (loginState.InsuranceCompanyId.HasValue) claims.Add(new Claim("urn:fenrerix.insurancecompanyid", loginState.InsuranceCompanyId.Value.ToString("D")));
        if (loginState.SignOnSessionKey is not null) claims.Add(new Claim("urn:sytenex:signonsessionkey", loginState.SignOnSessionKey));
        claims.Add(new Claim(ClaimTypes.NameIdentifier, loginState.UserIdentifier));
        // The bool formats as "True" or "False", tagged with the XML Schema boolean value type.
        claims.Add(new Claim("urn:fenrerix.isprofilecomplete", $"{loginState.IsProfileComplete}", "http://www.w3.org/2001/XMLSchema#boolean"));

        // A non-empty authentication type makes the identity count as authenticated.
        var user = new ClaimsPrincipal(new ClaimsIdentity(claims, "internal"));
        return new AuthenticationState(user);
    }
    private static AuthenticationState CreateEmptyAuthenticationState()
    {
        // A principal with no identity is treated as not signed in.
        var identity = new ClaimsPrincipal();
        return new AuthenticationState(identity);
    }
}
