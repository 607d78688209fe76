/*
 * Signs users in from a form posted by the sign-in service, keeps them in cookie sessions and
 * reports the session's state. Login sends the browser to the configured sign-in address with a
 * return path that LocalUrl has narrowed to this host. SignedIn finds or creates the user, records
 * the login and issues the cookie with id, session-key and role claims. LoginState reads that user
 * back, and Logout ends the session and deletes the extra cookie.
 */
using System.Security.Claims;
using Fenrerix.Domain;
using Fenrerix.Server.Authentication;
using Fenrerix.Server.Data;
using Fenrerix.Shared;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Controllers;

/// <summary>
/// Sign-in through the national sign-in service (here its stand-in, see README), the session cookies and the login state.
/// </summary>
[ApiController]
[Route("Authentication")]
public class AuthenticationController(
    IUserRepository userRepository,
    IInsuranceCompanyRepository insuranceCompanyRepository,
    CurrentUser currentUser,
    FenrerixDbContext db,
    IConfiguration configuration) : ControllerBase
{
    /// <summary>
    /// returnTo passes through LocalUrl before it is escaped, so the sign-in service is handed a
    /// path on this host, or / when returnTo is missing.
    /// </summary>
    [HttpGet("Login")]
    public IActionResult Login(string? returnTo)
        => Redirect($"{configuration["SignIn:Url"]}?returnTo={Uri.EscapeDataString(LocalUrl(returnTo))}");

    /// <summary>
    /// Where the sign-in service hands back who signed in: a citizen by CPR number, or a professional by CVR number.
    /// </summary>
    [HttpPost("SignedIn")]
    public async Task<IActionResult> SignedIn([FromForm] string name, [FromForm] string? cpr, [FromForm] string? cvr,
        [FromForm] string? returnTo)
    {
        // Exactly one of CPR and CVR must be given: when both are present or both are blank, the
        // two tests are equal (true == true) and the post is refused.
        if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(cpr) == string.IsNullOrWhiteSpace(cvr))
            return BadRequest("Angiv navn og enten CPR-nummer eller CVR-nummer.");

        var userKey = cpr != null ? Session.CitizenUserKey(cpr) : Session.ProfessionalUserKey(cvr!, name);
        // The roles are included because RoleNames feeds the role claims below.
        var user = await userRepository.GetUsersIncludingAllRoles().SingleOrDefaultAsync(x => x.UserKey == userKey);
        if (user == null)
        {
            user = cpr != null
                ? new PersonUser { UserKey = userKey, Name = name, Cpr = cpr }
                : new ProfessionalUser { UserKey = userKey, Name = name, Cvr = cvr };
            userRepository.AddUser(user);
        }
        // The CVR is filled only on a user that has none, and a stored CVR is kept; LoginState
        // finds the insurance company by it.
        user.Cvr ??= cvr;
        user.LastLogin = DateTimeOffset.Now;
        await db.SaveChangesAsync();

        // Each sign-in gets a fresh session key of 32 hex digits without hyphens (format N), which
        // LoginState returns as SignOnSessionKey.
        var identity = new ClaimsIdentity(
            [new Claim(ClaimTypes.NameIdentifier, user.UserId.ToString()), new Claim(Session.SessionKeyClaim, Guid.NewGuid().ToString("N")),
                ..user.RoleNames.Select(role => new Claim(ClaimTypes.Role, role))],
            CookieAuthenticationDefaults.AuthenticationScheme);
        await Session.SignInAsync(HttpContext, new ClaimsPrincipal(identity));

        return LocalRedirect(LocalUrl(returnTo));
    }

    [HttpGet("LoginState")]
    public async Task<ActionResult<LoginState>> LoginState()
    {
        var user = await currentUser.GetUserAsync();
        if (user == null)
            return NoContent();

        var company = user.Cvr == null
            ? null
            : await insuranceCompanyRepository.GetAllIncludingInactive().FirstOrDefaultAsync(x => x.CvrNumber == user.Cvr);
        return new LoginState
        {
            Roles = user.RoleNames.ToList(),
            UserName = user.Name,
            OrganizationName = company?.Name,
            InsuranceCompanyId = company?.CompanyId,
            SignOnSessionKey = User.FindFirstValue(Session.SessionKeyClaim),
            UserIdentifier = user.UserId.ToString(),
            IsProfileComplete = !string.IsNullOrEmpty(user.Email)
        };
    }

    [HttpGet("logout")]
    public async Task<IActionResult> Logout()
    {
        await HttpContext.SignOutAsync();
        // The delete carries path /, and the browser drops the cookie only when this matches the
        // cookie's path.
        Response.Cookies.Delete(Session.UidCookie, new CookieOptions { Path = "/" });
        return LocalRedirect("/loggetud");
    }

    private string LocalUrl(string? url)
    {
        // An absolute http(s) address is cut to its path and query when its host is the request's
        // host, so an address on this host ending in /sager?id=1 yields /sager?id=1, while any
        // other host yields /. All other input, null included, passes only if IsLocalUrl accepts
        // it.
        if (Uri.TryCreate(url, UriKind.Absolute, out var absolute) && absolute.Scheme is "http" or "https")
            return absolute.Host == Request.Host.Host ? absolute.PathAndQuery : "/";
        return Url.IsLocalUrl(url) ? url! : "/";
    }
}
