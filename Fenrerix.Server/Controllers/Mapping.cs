/*
 * Turns the core domain entities (users, loss events, announcements, notifications) into the
 * models sent to the client, one extension method per shape. Nested values come only from
 * navigations the caller has loaded; an absent one leaves its field null.
 */
using Fenrerix.Domain;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Shared;

namespace Fenrerix.Server.Controllers;

/// <summary>
/// The shared models the client reads, made from the domain's entities.
/// </summary>
public static partial class Mapping
{
    /// <summary>
    /// UserCompanyRoles must be non-null, as Select on null throws; each role and company is copied
    /// only when its navigation is loaded, else left null. The nested RoleModel has the same shape
    /// Role.ToModel builds.
    /// </summary>
    public static UserModel ToModel(this User user) => new()
    {
        UserId = user.UserId,
        UserKey = user.UserKey,
        Name = user.Name,
        Email = user.Email,
        Cpr = user.Cpr,
        Cvr = user.Cvr,
        LastLogin = user.LastLogin,
        Address = user.Address,
        City = user.City,
        PostalCode = user.PostalCode,
        Country = user.Country,
        PhoneNumber = user.PhoneNumber,
        DisableEmailNotifications = user.DisableEmailNotifications,
        UserCompanyRoles = user.UserCompanyRoles.Select(x => new UserCompanyRoleModel
        {
            UserId = x.UserId,
            RoleName = x.RoleName,
            Role = x.Role == null ? null : new RoleModel { RoleName = x.Role.RoleName, DisplayName = x.Role.DisplayName },
            CompanyId = x.CompanyId,
            Company = x.Company == null ? null : new CompanyModel(x.Company.CompanyId, x.Company.Name, x.Company.CvrNumber)
        }).ToList()
    };

    public static UserInfo ToInfo(this User user) => new() { UserId = user.UserId, Name = user.Name };

    /// <summary>
    /// The short form the Infos endpoints return; the entity's LossEventId is exposed as
    /// DeclaredLossEventId.
    /// </summary>
    public static LossEventInfo ToInfo(this LossEvent lossEvent) => new()
    {
        DeclaredLossEventId = lossEvent.LossEventId,
        Title = lossEvent.Title,
        LossEventType = lossEvent.LossEventType,
        EventDate = lossEvent.EventDate,
        ClaimsFilingDeadline = lossEvent.ClaimsFilingDeadline,
        AffectedZipCodes = lossEvent.AffectedZipCodes
    };

    /// <summary>
    /// Copies the active window unchanged; whether an announcement is in force is decided by the
    /// controller's query, not here.
    /// </summary>
    public static OperationAnnouncementModel ToModel(this OperationAnnouncement announcement) => new()
    {
        Id = announcement.Id,
        Title = announcement.Title,
        Message = announcement.Message,
        ActiveFrom = announcement.ActiveFrom,
        ActiveTo = announcement.ActiveTo
    };

    /// <summary>
    /// CaseFileNumber is null unless CaseFile was loaded, which is why NotificationsController
    /// includes it before mapping.
    /// </summary>
    public static NotificationInfo ToInfo(this Notification notification) => new()
    {
        NotificationId = notification.NotificationId,
        NotificationType = notification.NotificationType,
        EntityId = notification.EntityId,
        CaseFileNumber = notification.CaseFile?.CaseFileNumber,
        Created = notification.Created,
        Text = notification.Text,
        HasBeenRead = notification.HasBeenRead
    };
}
