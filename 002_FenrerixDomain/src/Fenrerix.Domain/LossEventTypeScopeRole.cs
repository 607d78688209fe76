/*
 * Role scoped to a loss event type. Its name and display name are computed from the base role and
 * the loss event type, and both setters discard any assigned value.
 */
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public class LossEventTypeScopeRole(BaseRole baseRole, LossEventType lossEventType) : Role(baseRole)
{
    public LossEventType LossEventType { get; set; } = lossEventType;

    public override string RoleName
    {
        get => $"{BaseRole.GetValueName()}:{LossEventType.GetValueName()}";
        set {}
    }
    
    public override string DisplayName
    {
        get => $"{BaseRole.GetDisplayName()} - {LossEventType.GetDisplayName()}";
        set {}
    }
    
}
