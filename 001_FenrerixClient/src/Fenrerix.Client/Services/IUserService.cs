/*
 * Declares user operations: a paged listing whose request URI may be null, and updating a user
 * with roles or only the profile. It also has profile lookups by user id or CPR, several of which
 * may answer null.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Fenrerix.Models;
using Fenrerix.Shared;

namespace Fenrerix.Client.Services;

public interface IUserService
{
    Task<(IList<UserModel>, PaginationModel)> GetUsersAsync(string? requestUri);
    Task UpdateUserWithRolesAsync(UserModel user);
    Task UpdateUserProfileAsync(UserModel user);
    Task<UserInfo> GetUserInfoAsync(Guid userId);
    Task<UserModel?> GetUserProfileAsync();
    Task<UserProfileInfo?> GetUserProfileInfoFromIdAsync(Guid caseFileId, Guid userId);
    Task<UserProfileInfo?> GetUserProfileInfoFromCprAsync(Guid caseFileId, string cpr);
}
