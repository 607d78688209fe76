/*
 * Contract for fetching the status messages of one case file as a list.
 */
using Fenrerix.Models;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;

namespace Fenrerix.Client.Services;

public interface IClientStatusMessageService
{
    Task<IList<ClientStatusMessage>> GetStatusMessages(Guid caseFileId);
}
