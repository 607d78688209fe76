/*
 * Contract for watching for a token cookie. Checking can be started and stopped, and results are
 * raised through AuthenticationChanged as a LoginState.
 */
using System.Net;
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Infrastructure;
using Fenrerix.Domain.Core;
using Fenrerix.Shared;
using System.Net.Http.Json;

namespace Fenrerix.Client.Services;

public interface IAuthenticationService
{
    event EventHandler<LoginState> AuthenticationChanged;
    void StartCheckingForTokenCookie();
    void StopCheckingForToken();
    Task<LoginState> CheckForTokenCookieAndNotifyAsync();
}
