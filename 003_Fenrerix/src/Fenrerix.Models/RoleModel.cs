/*
 * Role with a name of up to 30 characters and a display name of up to 50.
 */
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models;

public class RoleModel
{
    [StringLength(30)]
    public string RoleName { get; set; }

    [StringLength(50)]
    public string DisplayName { get; set; }
}
