/*
 * Pairs a user id with a role name of at most 30 characters.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Domain;

public class UserRole
{
    public Guid UserId { get; set; }

    [StringLength(30)]
    public string RoleName { get; set; }
}
