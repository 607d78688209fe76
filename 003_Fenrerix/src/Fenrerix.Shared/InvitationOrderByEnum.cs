/*
 * Sort keys for invitation lists: by user name or by company name.
 */
namespace Fenrerix.Shared;

public enum InvitationOrderByEnum
{
    UserName,
    CompanyName
}
