/*
 * Declares representative-invitation calls: resending for a case card, and confirming by case-file
 * number and token.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Fenrerix.Client.Services;

namespace Fenrerix.Client.Services;

public interface IRepresentativeService
{
    Task ResendInvitation(Guid caseFileId, Guid representativeCardId);
    Task ConfirmInvitation(string caseFileNumber, string token);
}
