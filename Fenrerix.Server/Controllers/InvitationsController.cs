/*
 * Lets administrators list, create, delete and resend invitations that grant roles in an insurance
 * company, and lets the invited professional accept one. Create and Resend both go through
 * SendAsync, which sets a fresh random token and expiry and e-mails the link. Confirm looks the
 * invitation up by CVR number and token, checks its status and the user's CVR number, and then
 * merges its roles into the user's roles for the company. ManageableInvitations scopes every
 * administrator action. Each changing action ends with a single SaveChangesAsync.
 */
using System.Security.Cryptography;
using Fenrerix.Data.Repositories;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Mail;
using Fenrerix.Models;
using Fenrerix.Server.Authentication;
using Fenrerix.Server.Data;
using Fenrerix.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Controllers;

/// <summary>
/// Invitations to work in a company with some of its roles: an administrator invites by e-mail and CVR number, and the
/// professional signed in with that CVR number accepts through the link in the e-mail before it expires.
/// </summary>
[ApiController]
[Route("api/Invitations")]
public class InvitationsController(
    IInvitationRepository invitationRepository,
    IUserRepository userRepository,
    IRoleRepository roleRepository,
    IUserCompanyRoleRepository userCompanyRoleRepository,
    ICompanyRepository companyRepository,
    CurrentUser currentUser,
    IEmailSender emailSender,
    FenrerixDbContext db,
    ILogger<InvitationsController> logger) : ControllerBase
{
    /// <summary>
    /// Added to the time of each sending, so every new link gets fourteen days from when it is
    /// sent.
    /// </summary>
    public static readonly TimeSpan Validity = TimeSpan.FromDays(14);
    private const int PageSize = 20;

    [HttpGet]
    [Authorize(Roles = RoleGrants.Administrators)]
    public async Task<PagingResponse<InvitationModel>> Get(int? pageNumber, string? searchTerm, string? orderBy, bool? orderDesc)
    {
        var invitations = await ManageableInvitations();
        if (!string.IsNullOrWhiteSpace(searchTerm))
        {
            // A LIKE pattern for a substring match: "  hansen " becomes "%hansen%".
            var pattern = $"%{searchTerm.Trim()}%";
            // Invitations not yet accepted have no user, so they match only on e-mail, CVR number
            // or company name.
            invitations = invitations.Where(x => EF.Functions.Like(x.Email, pattern) || EF.Functions.Like(x.Cvr, pattern)
                                                 || EF.Functions.Like(x.InsuranceCompany.Name, pattern)
                                                 || (x.User != null && EF.Functions.Like(x.User.Name, pattern)));
        }

        var descending = orderDesc ?? false;
        // Only UserName is ordered specially; a missing or unknown orderBy falls back to company
        // name. In user-name order, an invitation without a user sorts by its e-mail.
        var ordered = Enum.TryParse<InvitationOrderByEnum>(orderBy, out var order) && order == InvitationOrderByEnum.UserName
            ? descending ? invitations.OrderByDescending(x => x.User != null ? x.User.Name : x.Email) : invitations.OrderBy(x => x.User != null ? x.User.Name : x.Email)
            : descending ? invitations.OrderByDescending(x => x.InsuranceCompany.Name) : invitations.OrderBy(x => x.InsuranceCompany.Name);

        // Page numbers below 1 become 1; for example, pageNumber 0 gives page 1 and skips nothing.
        var page = Math.Max(pageNumber ?? 1, 1);
        // The count comes from the filtered query before paging, so TotalCount covers all matches.
        var totalCount = await invitations.CountAsync();
        // Ordering by e-mail and id after the main key makes the order total, so rows with equal
        // names cannot move between pages. AsSplitQuery loads the included data in separate
        // queries.
        var items = await ordered.ThenBy(x => x.Email).ThenBy(x => x.InvitationId)
            .Skip((page - 1) * PageSize).Take(PageSize).AsSplitQuery().ToListAsync();
        return new PagingResponse<InvitationModel>
        {
            Items = items.Select(x => x.ToModel()).ToList(),
            Pagination = new PaginationModel { CurrentPage = page, PageSize = PageSize, TotalCount = totalCount }
        };
    }

    [HttpPost]
    [Authorize(Roles = RoleGrants.Administrators)]
    public async Task<IActionResult> Create(InvitationModel model)
    {
        var current = await currentUser.GetUserAsync();
        // Only companies the current user may grant roles in are considered, so another company's
        // id is treated as not found here.
        var company = await RoleGrants.GrantableCompanies(current, companyRepository, userCompanyRoleRepository)
            .SingleOrDefaultAsync(x => x.CompanyId == model.CompanyId);
        // A company that exists but is not grantable gives 403; an unknown id gives 400.
        if (company == null)
            return await companyRepository.GetAll().AnyAsync(x => x.CompanyId == model.CompanyId)
                ? StatusCode(StatusCodes.Status403Forbidden, "Du kan ikke invitere til dette selskab.")
                : BadRequest("Selskabet findes ikke.");

        // Distinct makes a role requested twice count once.
        var roleNames = model.Roles.Select(x => x.RoleName).Distinct().ToList();
        var grantable = await RoleGrants.GrantableInInvitationAsync(current, company.CompanyId, roleRepository);
        // One role that cannot be granted refuses the whole invitation. For example, asking for
        // two roles where only the first is grantable returns 403 naming the second.
        if (roleNames.FirstOrDefault(name => grantable.All(x => x.RoleName != name)) is { } notGrantable)
            return StatusCode(StatusCodes.Status403Forbidden, $"Rollen {DisplayName(notGrantable)} kan ikke gives i en invitation til {company.Name}.");

        // The roles are taken from the grantable role objects rather than from the client's
        // models.
        var invitation = new Invitation
        {
            InvitationId = Guid.NewGuid(),
            Email = model.Email!.Trim(),
            Cvr = model.Cvr!.Trim(),
            InsuranceCompanyId = company.CompanyId,
            InsuranceCompany = company,
            Roles = grantable.Where(x => roleNames.Contains(x.RoleName)).ToList()
        };
        // Sending happens before the add, so the stored row already holds the token, expiry and
        // status. A failed e-mail still stores the invitation, with Failed status.
        await SendAsync(invitation);
        invitationRepository.Add(invitation);
        await db.SaveChangesAsync();
        return NoContent();
    }

    [HttpDelete("{invitationId:guid}")]
    [Authorize(Roles = RoleGrants.Administrators)]
    public async Task<IActionResult> Delete(Guid invitationId)
    {
        // The inner await builds the scoped query and the outer one runs it, so invitations
        // outside the administrator's companies answer 404.
        if (await (await ManageableInvitations()).SingleOrDefaultAsync(x => x.InvitationId == invitationId) is not { } invitation)
            return NotFound("Invitationen findes ikke.");
        // An accepted invitation is kept, because Confirm returns it again to the user who took
        // it.
        if (invitation.EmailInvitationStatus == EmailInvitationStatusType.Used)
            return BadRequest("Invitationen er taget imod og kan ikke slettes.");

        invitationRepository.Delete(invitation);
        await db.SaveChangesAsync();
        return NoContent();
    }

    /// <summary>Sends the invitation again with a new link; the old link no longer works.</summary>
    [HttpPost("{invitationId:guid}/resend")]
    [Authorize(Roles = RoleGrants.Administrators)]
    public async Task<IActionResult> Resend(Guid invitationId)
    {
        if (await (await ManageableInvitations()).SingleOrDefaultAsync(x => x.InvitationId == invitationId) is not { } invitation)
            return NotFound("Invitationen findes ikke.");
        if (invitation.EmailInvitationStatus == EmailInvitationStatusType.Used)
            return BadRequest("Invitationen er allerede taget imod.");

        // The new token replaces the old one, so Confirm's lookup by token no longer finds the old
        // link. The status also becomes Sent or Failed again.
        await SendAsync(invitation);
        await db.SaveChangesAsync();
        return NoContent();
    }

    /// <summary>
    /// The signed-in professional with the invitation's CVR number accepts it: they get its roles in its company.
    /// </summary>
    [HttpPost("{cvr}/confirm")]
    [Authorize]
    public async Task<ActionResult<InvitationModel>> Confirm(string cvr, string? token)
    {
        // Without a token the lookup is skipped. Otherwise both the CVR number and the token must
        // match.
        var invitation = string.IsNullOrEmpty(token)
            ? null
            : await invitationRepository.All.Include(x => x.User)
                .SingleOrDefaultAsync(x => x.Cvr == cvr && x.EmailInvitationToken == token);
        if (invitation == null)
            return NotFound("Invitationen findes ikke. Brug linket i den nyeste e-mail med invitationen.");

        var user = await currentUser.GetUserAsync();
        // A repeated confirmation by the same user returns the invitation again; any other user is
        // refused.
        if (invitation.EmailInvitationStatus == EmailInvitationStatusType.Used)
            return invitation.UserId == user.UserId
                ? invitation.ToModel()
                : BadRequest("Invitationen er allerede taget imod.");
        // Expiry is judged here only by the stored status value.
        if (invitation.EmailInvitationStatus == EmailInvitationStatusType.Expired)
            return BadRequest("Invitationen er udløbet. Bed den, der inviterede dig, om at sende den igen.");
        // The CVR numbers are compared as exact strings.
        if (user.Cvr != invitation.Cvr)
            return StatusCode(StatusCodes.Status403Forbidden,
                $"Invitationen er til CVR-nummer {invitation.Cvr}. Log ind med erhvervs-login for det CVR-nummer for at tage imod den.");

        // Union keeps the roles the user already has in the company and adds the invited ones. For
        // example, holding A and B and invited to B and C gives A, B and C.
        var held = user.UserCompanyRoles.Where(x => x.CompanyId == invitation.InsuranceCompanyId).Select(x => x.Role);
        user.UpdateRolesForCompany(invitation.InsuranceCompanyId, held.Union(invitation.Roles).ToList());
        // Linking the user and marking the invitation as used makes later confirmations take the
        // branch that checks for the same user.
        invitation.UserId = user.UserId;
        invitation.User = user;
        invitation.EmailInvitationStatus = EmailInvitationStatusType.Used;
        userRepository.UpdateUser(user);
        await db.SaveChangesAsync();
        return invitation.ToModel();
    }

    /// <summary>All invitations for a system administrator; a local administrator's those to the companies they administer.</summary>
    private async Task<IQueryable<Invitation>> ManageableInvitations()
    {
        var current = await currentUser.GetUserAsync();
        // User is included so the search, the ordering and ToModel can read the user's name.
        var invitations = invitationRepository.All.Include(x => x.User);
        if (current.IsSystemAdministrator)
            return invitations;

        // The company ids remain a query, so they become a subquery of the invitation query
        // instead of being loaded.
        var companyIds = RoleGrants.GrantableCompanies(current, companyRepository, userCompanyRoleRepository).Select(x => x.CompanyId);
        return invitations.Where(x => companyIds.Contains(x.InsuranceCompanyId));
    }

    /// <summary>Gives the invitation a new link valid for <see cref="Validity"/> and e-mails it; a failed sending is kept as the status.</summary>
    private async Task SendAsync(Invitation invitation)
    {
        // 32 random bytes encode to 43 URL-safe characters without padding, so the token can go in
        // the link as it is.
        invitation.EmailInvitationToken = WebEncoders.Base64UrlEncode(RandomNumberGenerator.GetBytes(32));
        // The expiry uses the server's local clock and offset.
        invitation.EmailInvitationTokenExpiryTime = DateTimeOffset.Now.Add(Validity);

        // The link is built from the incoming request's scheme, host and path base, so it points
        // back to the address the administrator used.
        var link = $"{Request.Scheme}://{Request.Host}{Request.PathBase}/invitationer"
                   + $"?cvr={Uri.EscapeDataString(invitation.Cvr)}&token={Uri.EscapeDataString(invitation.EmailInvitationToken)}";
        // One role per line, in the order InListOrder gives.
        var roles = string.Join(Environment.NewLine, invitation.Roles.InListOrder().Select(x => $"- {x.DisplayName}"));
        var body = $"""
            Du er inviteret til at arbejde i Fenrerix for {invitation.InsuranceCompany.Name} med disse roller:
            {roles}

            Log ind med erhvervs-login for CVR-nummer {invitation.Cvr} og tag imod invitationen her:
            {link}

            Linket virker til {invitation.EmailInvitationTokenExpiryTime:dd-MM-yyyy 'kl.' HH:mm}.
            """;
        // Any exception from the mail sender is logged and recorded as Failed instead of failing
        // the request.
        try
        {
            await emailSender.SendAsync(invitation.Email, $"Invitation til Fenrerix fra {invitation.InsuranceCompany.Name}", body);
            invitation.EmailInvitationStatus = EmailInvitationStatusType.Sent;
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "The invitation {InvitationId} could not be e-mailed", invitation.InvitationId);
            invitation.EmailInvitationStatus = EmailInvitationStatusType.Failed;
        }
    }

    /// <summary>
    /// All roles are loaded and searched in memory; an unknown name is shown as it is.
    /// </summary>
    private string DisplayName(string roleName)
        => roleRepository.GetRoles().AsEnumerable().FirstOrDefault(x => x.RoleName == roleName)?.DisplayName ?? roleName;
}
