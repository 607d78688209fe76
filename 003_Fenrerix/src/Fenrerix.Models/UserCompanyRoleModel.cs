/*
 * Links a user to a company under a role, by ids and role name, with optional loaded objects for
 * each.
 */
using System;

namespace Fenrerix.Models;

public class UserCompanyRoleModel
{
    public Guid UserId { get; set; }
    public UserModel? User { get; set; }
    public string? RoleName { get; set; }
    public RoleModel? Role { get; set; }
    public Guid CompanyId { get; set; }
    public CompanyModel? Company { get; set; }
}
