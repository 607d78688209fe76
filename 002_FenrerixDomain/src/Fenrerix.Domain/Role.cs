using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

/// <summary>
/// Abstract role built on a base role, with subclasses supplying the role name and display name.
/// The static members hold system-scoped roles as shared instances and create
/// loss-event-type-scoped roles on demand. Equality and hashing go by RoleName, so two separately
/// created scoped roles with the same base role and loss event type compare equal.
/// </summary>
public abstract class Role(BaseRole baseRole) : IEquatable<Role>
{
    [StringLength(30)]
    public abstract string RoleName { get; set; }
    
    [StringLength(50)]
    public abstract string DisplayName { get; set; }
    
    public BaseRole BaseRole { get;  set; } = baseRole;
    
    public ICollection<CompanyScopedRole> CompanyScopedRoles { get; set; } = [];

    public static readonly SystemScopeRole SystemAdministrator = new(BaseRole.SystemAdministrator);
    public static LossEventTypeScopeRole Supervisor(LossEventType lossEventType) => new(BaseRole.Supervisor, lossEventType);
    
    public static readonly SystemScopeRole LocalAdministrator = new(BaseRole.LocalAdministrator);
    public static LossEventTypeScopeRole CentralAssessor(LossEventType lossEventType) => new (BaseRole.CentralAssessor, lossEventType);
    public static LossEventTypeScopeRole LocalAssessor(LossEventType lossEventType) => new (BaseRole.LocalAssessor, lossEventType);
    
    public static LossEventTypeScopeRole CaseWorker(LossEventType lossEventType) => new (BaseRole.CaseWorker, lossEventType);

    public bool Equals(Role? other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        return RoleName == other.RoleName;
    }

    public override bool Equals(object? obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        // Requires the same runtime type before comparing names, whereas the IEquatable overload
        // compares names across any Role subclasses.
        return obj.GetType() == GetType() && Equals((Role)obj);
    }

    public override int GetHashCode()
    {
        return RoleName.GetHashCode();
    }

    public static bool operator ==(Role? left, Role? right)
    {
        // Static object.Equals handles nulls and then calls the overridden Equals(object), so ==
        // also requires the same runtime type.
        return Equals(left, right);
    }

    public static bool operator !=(Role? left, Role? right)
    {
        return !Equals(left, right);
    }
}
