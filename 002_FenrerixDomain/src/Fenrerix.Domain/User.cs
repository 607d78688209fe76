/*
 * Holds a person's profile and contact fields, with validation attributes, and derives what the
 * user may do from the UserCompanyRoles list, where each entry links the user to one company and
 * one role. Most queries filter that list by BaseRole and optionally by company, keep only
 * LossEventTypeScopeRole roles and return a distinct read-only LossEventType list.
 * UpdateRolesForCompany rewrites the links for one company, and HasOneOfRolesInACompanyExpression
 * gives a filter expression for queries over users. The role and company queries read the Role and
 * Company objects of each link, so these must be set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.Extensions.DependencyInjection;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public abstract class User : AbstractUser
{
    /// <summary>
    /// One shared SystemUser instance, created once when the class is first used.
    /// </summary>
    public static readonly SystemUser SystemUser = new();

    protected User()
    {
    }

    [StringLength(128)] public string UserKey { get; set; }

    [StringLength(50)] public string Name { get; set; }

    [StringLength(254)] public string Email { get; set; }

    [StringLength(15)]
    [Phone]
    public string PhoneNumber { get; set; }

    [StringLength(50)] public string Address { get; set; }

    [StringLength(25)] public string City { get; set; }

    /// <summary>
    /// RegularExpressionAttribute requires the whole value to match, so this means exactly four
    /// digits; null and empty values are not checked by it.
    /// </summary>
    [RegularExpression(@"\d{4}")] public string PostalCode { get; set; }

    [StringLength(60)] public string Country { get; set; }

    /// <summary>
    /// Length and pattern together require exactly ten digits, with no dash or space; an empty
    /// value passes.
    /// </summary>
    [StringLength(10)]
    [RegularExpression(@"\d{10}", ErrorMessage = "CPR-nummer skal være 10 cifre uden tegn.")]
    public string Cpr { get; set; }

    [StringLength(8)]
    [RegularExpression(@"\d{8}", ErrorMessage = "CVR-nummer skal være 8 cifre uden tegn.")]
    public string Cvr { get; set; }

    public bool DisableEmailNotifications { get; set; }

    /// <summary>
    /// Starts empty rather than null, so the queries below return empty results instead of throwing
    /// for a user with no links.
    /// </summary>
    public List<UserCompanyRole> UserCompanyRoles { get; set; } = new();

    /// <summary>
    /// Links with the same base role in different companies or loss event types give one name, so
    /// two CaseWorker links yield one entry.
    /// </summary>
    public IEnumerable<string> RoleNames => UserCompanyRoles.Select(x => x.Role.BaseRole).Distinct().Select(x => x.ToString());

    public bool HasBaseRole(BaseRole baseRole) => UserCompanyRoles.Any(x => x.Role.BaseRole == baseRole);

    public DateTimeOffset? LastLogin { get; set; }

    public ICollection<Notification> Notifications { get; set; } = new List<Notification>();

    /// <summary>
    /// Determines if this user is a system administrator.
    /// </summary>
    public bool IsSystemAdministrator => HasBaseRole(BaseRole.SystemAdministrator);

    /// <summary>
    /// Links whose role is not a LossEventTypeScopeRole are skipped by OfType, so system-wide roles
    /// add nothing; duplicates across companies collapse to one.
    /// </summary>
    public IReadOnlyCollection<LossEventType> LossEventTypes()
    {
        return UserCompanyRoles
            .Select(x => x.Role)
            .OfType<LossEventTypeScopeRole>()
            .Select(x => x.LossEventType)
            .Distinct()
            .ToList()
            .AsReadOnly();
    }

    public IReadOnlyCollection<LossEventType> SupervisorLossEventTypes()
    {
        return UserCompanyRoles
            .Where(x => x.Role.BaseRole == BaseRole.Supervisor)
            .Select(x => x.Role)
            .OfType<LossEventTypeScopeRole>()
            .Select(x => x.LossEventType)
            .Distinct()
            .ToList()
            .AsReadOnly();
    }

    public IReadOnlyCollection<LossEventType> CentralAssessorLossEventTypes()
    {
        return UserCompanyRoles
            .Where(x => x.Role.BaseRole == BaseRole.CentralAssessor)
            .Select(x => x.Role)
            .OfType<LossEventTypeScopeRole>()
            .Select(x => x.LossEventType)
            .Distinct()
            .ToList()
            .AsReadOnly();
    }

    public IReadOnlyCollection<LossEventType> CaseWorkerLossEventTypes()
    {
        return UserCompanyRoles
            .Where(x => x.Role.BaseRole == BaseRole.CaseWorker)
            .Select(x => x.Role)
            .OfType<LossEventTypeScopeRole>()
            .Select(x => x.LossEventType)
            .Distinct()
            .ToList()
            .AsReadOnly();
    }

    public IReadOnlyCollection<LossEventType> LocalAssessorLossEventTypes()
    {
        return UserCompanyRoles
            .Where(x => x.Role.BaseRole == BaseRole.LocalAssessor)
            .Select(x => x.Role)
            .OfType<LossEventTypeScopeRole>()
            .Select(x => x.LossEventType)
            .Distinct()
            .ToList()
            .AsReadOnly();
    }

    /// <summary>
    /// Like CaseWorkerLossEventTypes, but only links to the given company count.
    /// </summary>
    public IReadOnlyCollection<LossEventType> CaseWorkerLossEventTypesForCompany(Guid companyId)
    {
        return UserCompanyRoles
            .Where(x => x.Role.BaseRole == BaseRole.CaseWorker && x.CompanyId == companyId)
            .Select(x => x.Role)
            .OfType<LossEventTypeScopeRole>()
            .Select(x => x.LossEventType)
            .Distinct()
            .ToList()
            .AsReadOnly();
    }

    public IReadOnlyCollection<LossEventType> LocalAssessorLossEventTypesForCompany(Guid companyId)
    {
        return UserCompanyRoles
            .Where(x => x.Role.BaseRole == BaseRole.LocalAssessor && x.CompanyId == companyId)
            .Select(x => x.Role)
            .OfType<LossEventTypeScopeRole>()
            .Select(x => x.LossEventType)
            .Distinct()
            .ToList()
            .AsReadOnly();
    }

    /// <summary>
    /// Deduplicates by CompanyId rather than by object, so two links to the same company with
    /// different Company instances give one entry.
    /// </summary>
    public IReadOnlyCollection<Company> LocalAdministratorForCompanies()
    {
        return UserCompanyRoles
            .Where(x => x.Role.BaseRole == BaseRole.LocalAdministrator)
            .Select(x => x.Company)
            .DistinctBy(x => x.CompanyId)
            .ToList()
            .AsReadOnly();
    }

    public IReadOnlyCollection<Company> CaseWorkerForCompanies()
    {
        return UserCompanyRoles
            .Where(x => x.Role.BaseRole == BaseRole.CaseWorker)
            .Select(x => x.Company)
            .DistinctBy(x => x.CompanyId)
            .ToList()
            .AsReadOnly();
    }

    /// <summary>
    /// Returns an expression tree rather than a delegate, so it can be used in queries over users;
    /// it matches on the stored RoleName of each link and captures the roles list as given.
    /// </summary>
    public static Expression<Func<User, bool>> HasOneOfRolesInACompanyExpression(List<string> roles)
    {
        return u => u.UserCompanyRoles.Any(x =>
            roles.Any(filterRole =>
                x.RoleName == filterRole
            ));
    }

    /// <summary>
    /// Filters by company first, so a case worker role for the same loss event type in another
    /// company does not count.
    /// </summary>
    public bool IsCaseWorkerFor(Guid insuranceCompanyId, LossEventType lossEventType)
    {
        return UserCompanyRoles
            .Where(x => x.CompanyId == insuranceCompanyId)
            .Select(x => x.Role)
            .OfType<LossEventTypeScopeRole>()
            .Any(x => x.BaseRole == BaseRole.CaseWorker && x.LossEventType == lossEventType);
    }
    
    public bool HasRole(BaseRole baseRole) => UserCompanyRoles.Any(x => x.Role.BaseRole == baseRole);

    public override string GetUserName() => Name;

    public PostalAddress GetPostalAddress()
    {
        var postalAddress = new PostalAddress()
        {
            Address = Address,
            PostalCode = PostalCode,
            City = City,
            Country = Country
        };

        return postalAddress;
    }

    /// <summary>
    /// Updates the user's roles for a specific company.
    /// </summary>
    public void UpdateRolesForCompany(Guid companyId, List<Role> roles)
    {
        // Materialised with ToList so the old links stay fixed while UserCompanyRoles is changed
        // in the loops below.
        var oldRoles = UserCompanyRoles.Where(x => x.CompanyId == companyId).ToList();

        // Except uses the Role equality and also drops duplicates, so a role passed twice adds one
        // link; the new link sets only RoleName, not the Role object.
        foreach (var newRole in roles.Except(oldRoles.Select(x => x.Role)))
        {
            UserCompanyRoles.Add(new UserCompanyRole()
            {
                UserId = UserId,
                CompanyId = companyId,
                RoleName = newRole.RoleName
            });
        }

        // Single throws unless exactly one link matches this user, company and role.
        foreach (var oldRole in oldRoles.Select(x => x.Role).Except(roles))
        {
            UserCompanyRoles.Remove(UserCompanyRoles.Single(x => x.UserId == UserId && x.CompanyId == companyId && x.Role == oldRole));
        }
    }
}
