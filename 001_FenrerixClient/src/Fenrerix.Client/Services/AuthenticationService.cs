using System.Net;
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Infrastructure;
using Fenrerix.Domain.Core;
using Fenrerix.Shared;
using System.Net.Http.Json;

namespace Fenrerix.Client.Services;

/// <summary>
/// Polls the "uid" cookie once a second and raises AuthenticationChanged when a new or changed uid
/// yields a login state, or when the uid disappears.
/// </summary>
public class AuthenticationService : IAuthenticationService, IDisposable
{
  private Timer timer;
  private bool running = false;
  private readonly ICookie _cookie;
  private readonly NavigationManager _navigationManager;
  private readonly HttpClient _httpClient;

  /// <summary>
  /// Event that is triggered when the authentication state changes.
  /// </summary>
  public event EventHandler<LoginState> AuthenticationChanged;

  public AuthenticationService(ICookie cookie, NavigationManager navigationManager, HttpClient httpClient)
  {
    _cookie = cookie;
    _navigationManager = navigationManager;
    _httpClient = httpClient;
  }

  /// <summary>
  /// Start checking for the "uid" cookie, which contains the key for future requests.
  /// </summary>
  public void StartCheckingForTokenCookie()
  {
    if (!running)
    {
      // The first check runs at once, then every 1000 ms. Ticks do not wait for the previous check
      // to finish.
      timer = new Timer(async (a) => await CheckForTokenCookieAndNotifyAsync(), null, 0, 1000);
      running = true;
    }
  }

  /// <summary>
  /// Stop checking for the "uid" cookie, which contains the key for future requests.
  /// Calling Dispose() on the <see cref="Timer"/>, which is the thing that actually checks.
  /// </summary>
  public void StopCheckingForToken()
  {
    // Only the timer is stopped; _previousUid is kept, and the service can be started again.
    Dispose();
    running = false;
  }

  private string _previousUid = null;

  /// <summary>
  /// Checking for the "uid" cookie, which contains the key for future requests.
  /// If found, send it to the server which sends back the authentication state,
  /// which contains a list of functions/roles etc.
  /// This method is called by the timer <see cref="Timer"/>.
  /// If the login state has changed, notify all subscribers through the <see cref="AuthenticationChanged"/> event.
  /// </summary>
  public async Task<LoginState> CheckForTokenCookieAndNotifyAsync()
  {
    var currentUid = await _cookie.GetValue("uid");
    if (currentUid != null)
    {
      // The second "_"-separated part is read as a URL-encoded expiry. A past expiry counts as no
      // cookie; a missing or unparsable one leaves the uid in use.
      var uidParts = currentUid.Split("_");
      if (uidParts.Length > 1 && DateTimeOffset.TryParse( WebUtility.UrlDecode(uidParts[1]), out var expirationDate ) && expirationDate < DateTimeOffset.UtcNow)
      {
        currentUid = null;
      }
    }
    

    LoginState newLoginState = null;
    if (!string.IsNullOrEmpty(currentUid))
    {
      // The server is asked only when the uid is new or has changed, so an unchanged cookie costs
      // no request per tick.
      if (string.IsNullOrEmpty(_previousUid) || currentUid != _previousUid)
      {
        try
        {
          var response = await _httpClient.GetAsync("Authentication/LoginState");
          // Returning here skips the update of _previousUid, so the next tick asks the server
          // again. The same holds for HttpRequestException.
          if (!response.IsSuccessStatusCode)
            return null;
          // A 204 gives no state and no event, but the uid is still recorded and is not asked
          // about again until it changes.
          if (response.StatusCode != HttpStatusCode.NoContent)
          {
            newLoginState = await response.Content.ReadFromJsonAsync<LoginState>();

            if (newLoginState != null)
              AuthenticationChanged?.Invoke(this, newLoginState);
          }
        }

        catch (HttpRequestException)
        {
          return null;
        }
      }
    }
    else if (string.IsNullOrEmpty(currentUid) && !string.IsNullOrEmpty(_previousUid)) // notifying about logging out
    {
      AuthenticationChanged?.Invoke(this, null);
      _navigationManager.NavigateTo("/loggetud", forceLoad: true);
    }

    _previousUid = currentUid;
    return newLoginState;
  }

  public void Dispose()
  {
    timer?.Dispose();
  }
}

public class CaseFileChangeNotification
{
}
