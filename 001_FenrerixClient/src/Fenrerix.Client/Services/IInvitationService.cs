/*
 * Declares invitation operations: a paged listing from a request URI, creating, removing and
 * resending by id, and confirming by CVR and token.
 */
using Fenrerix.Models;
using Fenrerix.Shared;
using System.Net.Http.Json;

namespace Fenrerix.Client.Services;

public interface IInvitationService
{
    Task<(IList<InvitationModel> Entities, PaginationModel Pagination)> GetAsync(string requestUri);
    Task CreateInvitation(InvitationModel InvitationModel);
    Task RemoveInvitation(Guid InvitationId);
    Task<InvitationModel> ConfirmInvitation(string cvr, string token);
    Task ResendInvitation(Guid InvitationId);
}
