/*
 * Reads role lists from the server: all roles, roles the current user may grant, roles grantable
 * in an invitation, and company-scoped roles. Each method is one GET whose JSON body is
 * deserialized as the result, with the URI choosing which list.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Fenrerix.Domain;
using Fenrerix.Models;

namespace Fenrerix.Client.Services;

public class RoleService : IRoleService
{
    private readonly HttpClient _httpClient;

    public RoleService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<IList<RoleModel>> GetRolesAsync()
    {
        return await _httpClient.GetFromJsonAsync<IList<RoleModel>>("api/Roles");
    }

    public async Task<IList<RoleModel>> GetRolesGrantableByCurrentUser()
    {
        return await _httpClient.GetFromJsonAsync<IList<RoleModel>>("api/Roles/GrantableByCurrentUser");
    }

    public async Task<IList<RoleModel>> GetRolesGrantableInInvitation()
    {
        return await _httpClient.GetFromJsonAsync<IList<RoleModel>>("api/Roles/GrantableInInvitation");
    }

    /// <summary>
    /// The only result typed as nullable, so callers must handle a null list.
    /// </summary>
    public async Task<IList<CompanyScopedRole>?> GetCompanyScopedRoles()
    {
        return await _httpClient.GetFromJsonAsync<IList<CompanyScopedRole>>("api/Roles/CompanyScopedRoles");
    }
}
