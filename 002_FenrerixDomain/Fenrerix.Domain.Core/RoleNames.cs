/*
 * Builds role-name strings from BaseRole member names. The two system-wide roles use the bare
 * name; the others are tied to a loss event type.
 */
namespace Fenrerix.Domain.Core;

/// <summary>
/// The names of the well-known roles, as the roles themselves give them.
/// </summary>
public static class RoleNames
{
    public static string SystemAdministrator() => BaseRole.SystemAdministrator.GetValueName();
    public static string LocalAdministrator() => BaseRole.LocalAdministrator.GetValueName();
    public static string CaseWorker(LossEventType lossEventType) => Scoped(BaseRole.CaseWorker, lossEventType);
    public static string LocalAssessor(LossEventType lossEventType) => Scoped(BaseRole.LocalAssessor, lossEventType);
    public static string Supervisor(LossEventType lossEventType) => Scoped(BaseRole.Supervisor, lossEventType);
    public static string CentralAssessor(LossEventType lossEventType) => Scoped(BaseRole.CentralAssessor, lossEventType);

    /// <summary>
    /// Joins the two names with a colon: CaseWorker and Flood give "CaseWorker:Flood". Because the
    /// text comes from the member names, renaming a member changes the role string.
    /// </summary>
    private static string Scoped(BaseRole baseRole, LossEventType lossEventType)
        => $"{baseRole.GetValueName()}:{lossEventType.GetValueName()}";
}
