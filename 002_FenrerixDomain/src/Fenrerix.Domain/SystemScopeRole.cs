using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

/// <summary>
/// Represents a role that is system wide.
/// </summary>
public class SystemScopeRole : Role
{
    public SystemScopeRole(BaseRole baseRole) : base(baseRole)
    {
    }

    /// <summary>
    /// The value is derived from BaseRole, and the empty setter discards anything assigned.
    /// </summary>
    public override string RoleName
    {
        get => EnumHelper.GetValueName(BaseRole);
        set { }
    }

    public override string DisplayName
    {
        get => EnumHelper.GetDisplayName(BaseRole);
        set { }
    }
}
