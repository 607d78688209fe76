/*
 * Reads and updates users over HTTP. Listing returns items and pagination as a tuple; the two
 * updates PUT the whole model to different paths and check the status. The two profile-info
 * lookups handle status codes themselves: success returns the body, 404 returns null, anything
 * else throws.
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

public class UserService : IUserService
{
    private readonly HttpClient _httpClient;

    public UserService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }
    public async Task<(IList<UserModel>, PaginationModel)> GetUsersAsync(string? requestUri)
    {
        // A null URI asks for the default first listing; callers can pass a full URI, for example
        // one carrying paging query values.
        requestUri ??= "api/Users";
        var users = await _httpClient.GetFromJsonAsync<PagingResponse<UserModel>>(requestUri);
        // The paging wrapper is split so callers get the items and the pagination separately.
        return (users.Items, users.Pagination);
    }

    public async Task UpdateUserWithRolesAsync(UserModel user)
    {
        // The user's Id is put in the path while the same model goes in the body.
        var responseMessage = await _httpClient.PutAsJsonAsync<UserModel>($"api/Users/{user.UserId}", user);
        responseMessage.SytenexEnsureSuccessStatusCode();
    }

    public async Task UpdateUserProfileAsync(UserModel user)
    {
        // Same body as the role update, sent to the profile path instead.
        var response = await _httpClient.PutAsJsonAsync<UserModel>($"api/Users/Profile/{user.UserId}", user);
        response.SytenexEnsureSuccessStatusCode();
    }

    public async Task<UserInfo> GetUserInfoAsync(Guid userId)
    {
        var userInfo = await _httpClient.GetFromJsonAsync<UserInfo>($"api/Users/Info/{userId}");
        
        return userInfo;
    }

    public async Task<UserModel?> GetUserProfileAsync()
    {
        return await _httpClient.GetFromJsonAsync<UserModel>("api/Users/Profile");
    }

    public async Task<UserProfileInfo?> GetUserProfileInfoFromIdAsync(Guid caseFileId, Guid userId)
    {
        // GetAsync is used instead of GetFromJsonAsync so a 404 can be told apart from other
        // failures.
        var response = await _httpClient.GetAsync($"api/Users/ProfileInfoFromId/{caseFileId}/{userId}");
        if (response.IsSuccessStatusCode)
        {
            var userProfile = await response.Content.ReadFromJsonAsync<UserProfileInfo>();
            return userProfile;
        }
        // A missing profile is an expected result, returned as null rather than an error.
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }

        // Any other non-success status, for example 500, throws with the status code in the
        // message.
        throw new HttpRequestException($"HTTP request failed with status code {response.StatusCode}");
    }

    public async Task<UserProfileInfo?> GetUserProfileInfoFromCprAsync(Guid caseFileId, string cpr)
    {
        // Same status handling as the lookup by Id; only the path and key differ.
        var response = await _httpClient.GetAsync($"api/Users/ProfileInfoFromCpr/{caseFileId}/{cpr}");
        if (response.IsSuccessStatusCode)
        {
            var userProfile = await response.Content.ReadFromJsonAsync<UserProfileInfo>();
            return userProfile;
        }
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }

        throw new HttpRequestException($"HTTP request failed with status code {response.StatusCode}");
    }
}
