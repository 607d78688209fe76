using System.Security.Claims;
using Fenrerix.Domain;

namespace Fenrerix.Server.Authentication;

/// <summary>
/// The user of the current request, from the user id in the sign-in cookie.
/// </summary>
public class CurrentUser(IHttpContextAccessor httpContextAccessor, IUserRepository userRepository) : ICurrentUser
{
    public Guid? UserId => Guid.TryParse(httpContextAccessor.HttpContext?.User.FindFirstValue(ClaimTypes.NameIdentifier), out var id)
        ? id
        : null;

    public async Task<AbstractUser> GetCurrentUserAsync() => await GetUserAsync();

    public async Task<User> GetUserAsync() => UserId is { } id ? await userRepository.GetUserByIdAsync(id) : null;
}
