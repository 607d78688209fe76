/*
 * Three user shapes. The first has id and name. The second adds a company name and an integer
 * Rank. The third is the profile, with contact data, an email-notification opt-out and a postal
 * address.
 */
using Fenrerix.Domain.Core;

namespace Fenrerix.Shared;

public class UserInfo
{
    public Guid UserId { get; set; }
    public string? Name { get; set; }
}

public class RankedUserCompanyInfo
{
    public Guid UserId { get; set; }
    public string? Name { get; set; }
    public string? CompanyName { get; set; }
    public int Rank { get; set; }
}

public class UserProfileInfo
{
    public string? Name { get; set; }
    public string? PhoneNumber { get; set; }
    public string? Email { get; set; }
    public bool DisableEmailNotifications { get; set; }
    public PostalAddress? PostalAddress { get; set; }
}
