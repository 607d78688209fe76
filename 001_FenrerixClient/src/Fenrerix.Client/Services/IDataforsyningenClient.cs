/*
 * Fetches municipalities as a nullable string-to-string dictionary.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;

namespace Fenrerix.Client.Services;

public interface IDataforsyningenClient
{
    Task<IDictionary<string, string>?> GetMunicipalitiesAsync();
}
