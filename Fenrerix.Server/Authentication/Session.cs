using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;

namespace Fenrerix.Server.Authentication;

/// <summary>
/// How a signed-in person is known: a citizen by CPR number, a professional by company CVR number and name.
/// </summary>
public static class Session
{
    public static readonly TimeSpan SessionLength = TimeSpan.FromHours(8);

    public const string UidCookie = "uid";

    public const string SessionKeyClaim = "urn:sytenex:signonsessionkey";

    public static string CitizenUserKey(string cpr) => $"cpr:{cpr}";

    public static string ProfessionalUserKey(string cvr, string name) => $"cvr:{cvr}:{name.Trim().ToLowerInvariant()}";

    /// <summary>
    /// Signs the user in for a session: the sign-in cookie, and the uid cookie the client watches. A new uid cookie makes
    /// the client read the login state again.
    /// </summary>
    public static async Task SignInAsync(HttpContext context, ClaimsPrincipal user)
    {
        var expiry = DateTimeOffset.UtcNow.Add(SessionLength);
        await context.SignInAsync(user);
        context.Response.Cookies.Append(UidCookie, $"{user.FindFirstValue(SessionKeyClaim)}_{expiry:o}",
            new CookieOptions { HttpOnly = false, Expires = expiry, SameSite = SameSiteMode.Lax, Path = "/" });
    }
}
