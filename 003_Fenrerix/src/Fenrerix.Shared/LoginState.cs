/*
 * The signed-in user's state: role names, user and organization names, an optional insurance
 * company, and whether the profile is complete.
 */
namespace Fenrerix.Shared;

public class LoginState
{
    public IEnumerable<string> Roles { get; set; } = [];
    public string? UserName { get; set; }
    public string? OrganizationName { get; set; }
    public Guid? InsuranceCompanyId { get; set; }
    public string? SignOnSessionKey { get; set; }
    public string? UserIdentifier { get; set; }
    public bool IsProfileComplete { get; set; }
}
