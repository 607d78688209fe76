/*
 * Fetches the municipality list through the named "DataforsyningenClient" HTTP client and turns it
 * into a lookup from municipality code to name. It returns null when the request fails with
 * HttpRequestException.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;

namespace Fenrerix.Client.Services;

public class DataforsyningenClient : IDataforsyningenClient
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<IDataforsyningenClient> _logger;

    public DataforsyningenClient(IHttpClientFactory httpClientFactory, ILogger<IDataforsyningenClient> logger)
    {
        _httpClientFactory = httpClientFactory;
        _logger = logger;
    }

    public async Task<IDictionary<string, string>?> GetMunicipalitiesAsync()
    {
        var client = _httpClientFactory.CreateClient("DataforsyningenClient");

        try
        {
            // Only HttpRequestException is caught below. A JSON parse error, or a duplicate Kode
            // rejected by ToDictionary with ArgumentException, still reaches the caller.
            var municipalities = await client.GetFromJsonAsync<IEnumerable<DAWAKommuneModel>>("kommuner");
            
            return municipalities?.ToDictionary(x => x.Kode, x => x.Navn);
        }
        catch (HttpRequestException e)
        {
            _logger.LogWarning(e, e.Message);
            return null;
        }
    }

    class DAWAKommuneModel
    {
        public string Navn { get; set; }

        public string Kode { get; set; }
    }
}
