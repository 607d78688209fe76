/*
 * Links one user to one role within one company; RoleName holds the role as text of at most 30
 * characters.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Domain;

public class UserCompanyRole
{
    public Guid UserId { get; set; }
    public User User { get; set; }

    [StringLength(30)]
    public string RoleName { get; set; }

    public Guid CompanyId { get; set; }

    public Role Role { get; set; }

    public Company Company { get; set; }
}
