/*
 * Looks up fixed roles in a role query by comparing RoleName with names built by RoleNames, some
 * of them per loss event type. Each lookup uses Single, so it throws unless exactly one role
 * matches.
 */
using System;
using System.Linq;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public static class WellKnownRolesExtensions
{
    public static Role SystemAdministrator(this IQueryable<Role> roles)
        => roles.Single(x => x.RoleName == RoleNames.SystemAdministrator());

    public static Role LocalAdministrator(this IQueryable<Role> roles)
        => roles.Single(x => x.RoleName == RoleNames.LocalAdministrator());

    /// <summary>
    /// The name is built from the loss event type, so each loss event type selects its own case
    /// worker role.
    /// </summary>
    public static Role CaseWorker(this IQueryable<Role> roles, LossEventType lossEventType)
        => roles.Single(x => x.RoleName == RoleNames.CaseWorker(lossEventType));

    public static Role LocalAssessor(this IQueryable<Role> roles, LossEventType lossEventType)
        => roles.Single(x => x.RoleName == RoleNames.LocalAssessor(lossEventType));

    public static Role Supervisor(this IQueryable<Role> roles, LossEventType lossEventType)
        => roles.Single(x => x.RoleName == RoleNames.Supervisor(lossEventType));
    
    public static Role CentralAssessor(this IQueryable<Role> roles, LossEventType lossEventType)
        => roles.Single(x => x.RoleName == RoleNames.CentralAssessor(lossEventType));
}
