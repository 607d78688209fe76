using Fenrerix.Domain;
using Fenrerix.Models;
using Fenrerix.Server.Authentication;
using Fenrerix.Server.Data;
using Fenrerix.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Fenrerix.Server.Controllers;

[ApiController]
[Authorize]
[Route("api/Users")]
public class UsersController(IUserRepository userRepository, CurrentUser currentUser, FenrerixDbContext db) : ControllerBase
{
    [HttpGet("Profile")]
    public async Task<UserModel> GetProfile() => (await currentUser.GetUserAsync()).ToModel();

    /// <summary>
    /// A user changes the contact details of their own profile.
    /// </summary>
    [HttpPut("Profile/{userId:guid}")]
    public async Task<IActionResult> PutProfile(Guid userId, UserModel model)
    {
        var user = await currentUser.GetUserAsync();
        if (user.UserId != userId)
            return Forbid();

        user.Email = model.Email;
        user.PhoneNumber = model.PhoneNumber;
        user.Address = model.Address;
        user.PostalCode = model.PostalCode;
        user.City = model.City;
        user.Country = model.Country;
        user.DisableEmailNotifications = model.DisableEmailNotifications;
        userRepository.UpdateUser(user);
        await db.SaveChangesAsync();
        return NoContent();
    }

    [HttpGet("Info/{userId:guid}")]
    public async Task<ActionResult<UserInfo>> GetInfo(Guid userId)
        => await userRepository.GetUserByIdAsync(userId) is { } user ? user.ToInfo() : NotFound("Brugeren findes ikke.");
}
