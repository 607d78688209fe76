/*
 * Groups a user with their own company, the company their roles belong to, and those roles.
 */
using System;
using System.Collections.Generic;

namespace Fenrerix.Domain;

public class UserInCompany
{
    public User User { get; set; }

    public Guid? OwnCompanyId { get; set; }

    public Guid? RoleCompanyId { get; set; }

    public string RoleCompanyName { get; set; }

    public IEnumerable<Role> CompanyRoles { get; set; }
}
