// Stands in for Dataforsyningen/DAWA (the Danish address service), which cannot be reached here:
// the HTTP endpoints of the stand-in, mapped by the Fenrerix server under a prefix (default /dawa).
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Fenrerix.Dawa;

public static class DawaStandInEndpoints
{
    // DAWA's JSON: its own (Danish) property names, nulls written, letters such as ø unescaped.
    private static readonly JsonSerializerOptions Json = new()
    {
        Encoder = JavaScriptEncoder.Create(UnicodeRanges.All),
    };

    /// <summary>
    /// Maps the DAWA stand-in over the embedded dawa-data.json, open to anonymous callers:
    /// <list type="bullet">
    /// <item><c>GET {prefix}/kommuner</c> → <c>[{"kode":"0101","navn":"København"}, …]</c></item>
    /// <item><c>GET {prefix}/kommuner/{kode}</c> → one municipality, or 404</item>
    /// <item><c>GET {prefix}/autocomplete?q=&amp;type=&amp;startfra=&amp;adgangsadresseid=&amp;id=&amp;fuzzy&amp;per_side=&amp;supplerendebynavn=&amp;multilinje=&amp;postnr=&amp;kommunekode=</c>
    /// → <c>[{"type","tekst","forslagstekst","caretpos","data"}]</c>, as dawa-autocomplete2 reads it</item>
    /// <item><c>GET {prefix}/adresser/{id}</c>, <c>GET {prefix}/adgangsadresser/{id}</c> → the address (flat form), or 404</item>
    /// </list>
    /// </summary>
    public static IEndpointRouteBuilder MapDawaStandIn(this IEndpointRouteBuilder app, string prefix = "/dawa")
    {
        var data = DawaData.Default;
        var group = app.MapGroup(prefix).AllowAnonymous();

        group.MapGet("/kommuner", () => Results.Json(data.Municipalities, Json));

        group.MapGet("/kommuner/{kode}", (string kode) =>
            data.Municipalities.FirstOrDefault(x => x.Code.TrimStart('0') == kode.TrimStart('0')) is { } municipality
                ? Results.Json(municipality, Json)
                : Results.NotFound());

        group.MapGet("/autocomplete", (HttpRequest request) =>
            Results.Json(Autocomplete(request, data, prefix).Search(ReadQuery(request.Query)), Json));

        group.MapGet("/adresser/{id:guid}", (Guid id, HttpRequest request) =>
            Autocomplete(request, data, prefix).FindAddress(id) is { } address ? Results.Json(address, Json) : Results.NotFound());

        group.MapGet("/adgangsadresser/{id:guid}", (Guid id, HttpRequest request) =>
            Autocomplete(request, data, prefix).FindAccessAddress(id) is { } address ? Results.Json(address, Json) : Results.NotFound());

        return app;
    }

    private static DawaAutocomplete Autocomplete(HttpRequest request, DawaData data, string prefix) =>
        new(data, $"{request.Scheme}://{request.Host}{request.PathBase}/{prefix.Trim('/')}");

    private static DawaAutocompleteQuery ReadQuery(IQueryCollection query)
    {
        string? Text(string name) => query.TryGetValue(name, out var v) && !string.IsNullOrWhiteSpace(v.ToString()) ? v.ToString() : null;
        bool Flag(string name, bool fallback) => Text(name) is { } v ? !string.Equals(v, "false", StringComparison.OrdinalIgnoreCase) : fallback;
        Guid? Id(string name) => Guid.TryParse(Text(name), out var g) ? g : null;

        return new DawaAutocompleteQuery(
            Q: query["q"].ToString(),
            Type: Text("type") ?? DawaAutocomplete.Address,
            StartFrom: Text("startfra") ?? DawaAutocomplete.Road,
            AccessAddressId: Id("adgangsadresseid"),
            Id: Id("id"),
            Fuzzy: query.ContainsKey("fuzzy") && !string.Equals(query["fuzzy"].ToString(), "false", StringComparison.OrdinalIgnoreCase),
            PerPage: int.TryParse(Text("per_side"), out var perPage) ? perPage : 10,
            WithSupplementalCity: Flag("supplerendebynavn", true),
            MultiLine: Flag("multilinje", false),
            PostalCode: Text("postnr"),
            MunicipalityCode: Text("kommunekode"));
    }
}
