// Stands in for Dataforsyningen/DAWA (the Danish address service), which cannot be reached here:
// the /autocomplete search that the dawa-autocomplete2 widget calls, done over the stand-in's data.
using System.Text.Json.Serialization;

namespace Fenrerix.Dawa;

/// <summary>
/// The query parameters of DAWA's <c>GET /autocomplete</c> that the stand-in honours.
/// </summary>
/// <param name="Q">The text typed so far (q).</param>
/// <param name="Type">What is being looked for: "vejnavn", "adgangsadresse" or "adresse" (type; default "adresse").</param>
/// <param name="StartFrom">Where the search starts: "vejnavn", "adgangsadresse" or "adresse" (startfra; default "vejnavn").</param>
/// <param name="AccessAddressId">Only the addresses of this access address (adgangsadresseid).</param>
/// <param name="Id">Look up this one address or access address, as the widget does for an initial value (id).</param>
/// <param name="Fuzzy">When nothing matches exactly, answer with the closest matches (fuzzy).</param>
/// <param name="PerPage">The most suggestions to answer with (per_side; default 10).</param>
/// <param name="WithSupplementalCity">Put the supplementary town name in the texts (supplerendebynavn; default true).</param>
/// <param name="MultiLine">forslagstekst on several lines (multilinje).</param>
/// <param name="PostalCode">Only this postcode (postnr).</param>
/// <param name="MunicipalityCode">Only this municipality (kommunekode).</param>
public sealed record DawaAutocompleteQuery(
    string? Q,
    string Type = DawaAutocomplete.Address,
    string StartFrom = DawaAutocomplete.Road,
    Guid? AccessAddressId = null,
    Guid? Id = null,
    bool Fuzzy = false,
    int PerPage = 10,
    bool WithSupplementalCity = true,
    bool MultiLine = false,
    string? PostalCode = null,
    string? MunicipalityCode = null);

/// <summary>One suggestion in DAWA's autocomplete answer.</summary>
public sealed class DawaSuggestion
{
    [JsonPropertyName("type")] public string Type { get; init; } = "";
    [JsonPropertyName("tekst")] public string Text { get; init; } = "";
    [JsonPropertyName("forslagstekst")] public string SuggestionText { get; init; } = "";
    [JsonPropertyName("caretpos")] public int CaretPosition { get; init; }
    [JsonPropertyName("data")] public object Data { get; init; } = new();
}

/// <summary>The data of a "vejnavn" (road name) suggestion.</summary>
public sealed class DawaRoadData
{
    [JsonPropertyName("navn")] public string Name { get; init; } = "";
}

/// <summary>The data of an "adgangsadresse" (access address) suggestion, and the answer of /adgangsadresser/{id}.</summary>
public class DawaAccessAddressData
{
    [JsonPropertyName("id")] public Guid Id { get; init; }
    [JsonPropertyName("vejnavn")] public string Road { get; init; } = "";
    [JsonPropertyName("adresseringsvejnavn")] public string AddressingRoad { get; init; } = "";
    [JsonPropertyName("husnr")] public string Number { get; init; } = "";
    [JsonPropertyName("supplerendebynavn")] public string? SupplementalCity { get; init; }
    [JsonPropertyName("postnr")] public string PostalCode { get; init; } = "";
    [JsonPropertyName("postnrnavn")] public string PostalName { get; init; } = "";
    [JsonPropertyName("stormodtagerpostnr")] public string? LargeRecipientPostalCode { get; init; }
    [JsonPropertyName("stormodtagerpostnrnavn")] public string? LargeRecipientPostalName { get; init; }
    [JsonPropertyName("kommunekode")] public string MunicipalityCode { get; init; } = "";
    [JsonPropertyName("href"), JsonPropertyOrder(4)] public string Href { get; init; } = "";
}

/// <summary>The data of an "adresse" (address with floor and door) suggestion, and the answer of /adresser/{id}.</summary>
public sealed class DawaAddressData : DawaAccessAddressData
{
    [JsonPropertyName("etage"), JsonPropertyOrder(1)] public string? Floor { get; init; }
    [JsonPropertyName("dør"), JsonPropertyOrder(2)] public string? Door { get; init; }
    [JsonPropertyName("adgangsadresseid"), JsonPropertyOrder(3)] public Guid AccessAddressId { get; init; }
}

/// <summary>
/// DAWA's autocomplete over <see cref="DawaData"/>: road names first, then access addresses, then addresses,
/// going one step further whenever the step before has at most one match (as DAWA does). A text matches when
/// it starts with or contains the query, or when every word of the query starts a word of the text
/// (case-insensitive, commas and full stops ignored).
/// </summary>
public sealed class DawaAutocomplete
{
    public const string Road = "vejnavn";
    public const string AccessAddress = "adgangsadresse";
    public const string Address = "adresse";

    private const int RoadLevel = 0, AccessAddressLevel = 1, AddressLevel = 2;

    private readonly DawaData _data;
    private readonly string _hrefBase;

    /// <param name="data">The addresses searched.</param>
    /// <param name="hrefBase">Absolute URL of the stand-in (e.g. "http://host/dawa"), for the href of each address.</param>
    public DawaAutocomplete(DawaData data, string hrefBase)
    {
        _data = data;
        _hrefBase = hrefBase.TrimEnd('/');
    }

    public IReadOnlyList<DawaSuggestion> Search(DawaAutocompleteQuery query)
    {
        var type = Level(query.Type, Address);
        var perPage = Math.Clamp(query.PerPage, 1, 100);
        var addresses = _data.Addresses.Where(x =>
            (query.PostalCode is null || x.PostalCode == query.PostalCode) &&
            (query.MunicipalityCode is null || x.MunicipalityCode.TrimStart('0') == query.MunicipalityCode.TrimStart('0')))
            .ToList();

        if (query.Id is { } id)
        {
            return type == AccessAddressLevel
                ? addresses.Where(x => x.AccessAddressId == id).Take(1).Select(x => AccessSuggestion(x, query)).ToList()
                : addresses.Where(x => x.Id == id).Select(x => AddressSuggestion(x, query)).ToList();
        }

        if (query.AccessAddressId is { } accessAddressId)
        {
            addresses = addresses.Where(x => x.AccessAddressId == accessAddressId).ToList();
            if (type <= AccessAddressLevel)
                return addresses.Take(1).Select(x => AccessSuggestion(x, query)).ToList();
            var units = Match(addresses, x => AddressText(x, query.WithSupplementalCity), query.Q, query.Fuzzy);
            return (units.Count > 0 ? units : addresses).Take(perPage).Select(x => AddressSuggestion(x, query)).ToList();
        }

        var start = Math.Min(Level(query.StartFrom, Road), type);

        if (start == RoadLevel)
        {
            var roads = Match(addresses.Select(x => x.Road).Distinct(StringComparer.OrdinalIgnoreCase), x => x, query.Q, query.Fuzzy);
            if (type == RoadLevel || roads.Count > 1)
                return roads.Take(perPage).Select(RoadSuggestion).ToList();
        }

        if (start <= AccessAddressLevel)
        {
            var accessAddresses = addresses.GroupBy(x => x.AccessAddressId).Select(g => g.First());
            var matches = Match(accessAddresses, x => AccessText(x, query.WithSupplementalCity), query.Q, query.Fuzzy);
            if (type == AccessAddressLevel || matches.Count > 1)
                return matches.Take(perPage).Select(x => AccessSuggestion(x, query)).ToList();
            if (matches.Count == 1)
            {
                // One access address: its addresses (the units), narrowed by the query when that says more.
                var all = addresses.Where(x => x.AccessAddressId == matches[0].AccessAddressId).ToList();
                var units = Match(all, x => AddressText(x, query.WithSupplementalCity), query.Q, fuzzy: false);
                return (units.Count > 0 ? units : all).Take(perPage).Select(x => AddressSuggestion(x, query)).ToList();
            }
        }

        return Match(addresses, x => AddressText(x, query.WithSupplementalCity), query.Q, query.Fuzzy)
            .Take(perPage).Select(x => AddressSuggestion(x, query)).ToList();
    }

    /// <summary>The address with this id, in DAWA's flat form, or null.</summary>
    public DawaAddressData? FindAddress(Guid id) =>
        _data.Addresses.Where(x => x.Id == id).Select(AddressData).FirstOrDefault();

    /// <summary>The access address with this id, in DAWA's flat form, or null.</summary>
    public DawaAccessAddressData? FindAccessAddress(Guid id) =>
        _data.Addresses.Where(x => x.AccessAddressId == id).Select(AccessData).FirstOrDefault();

    private static int Level(string? name, string fallback) => (string.IsNullOrWhiteSpace(name) ? fallback : name.Trim().ToLowerInvariant()) switch
    {
        Road => RoadLevel,
        AccessAddress => AccessAddressLevel,
        _ => AddressLevel,
    };

    // ---- matching ----

    private static string Normalize(string? text) =>
        string.Join(' ', (text ?? "").ToLowerInvariant().Replace(',', ' ').Replace('.', ' ')
            .Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));

    private static List<T> Match<T>(IEnumerable<T> items, Func<T, string> text, string? query, bool fuzzy)
    {
        var q = Normalize(query);
        var tokens = q.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var candidates = items.Select(item => (item, text: Normalize(text(item)))).ToList();

        var matches = candidates
            .Select(x => (x.item, x.text, rank: Rank(x.text, q, tokens)))
            .Where(x => x.rank >= 0)
            .OrderBy(x => x.rank)
            .ThenByDescending(x => tokens.Count(t => x.text.Split(' ').Contains(t))) // whole words first; stable otherwise
            .Select(x => x.item)
            .ToList();
        if (matches.Count > 0 || !fuzzy || tokens.Length == 0)
            return matches;

        // Fuzzy: the texts that share the most query words.
        var scored = candidates.Select(x => (x.item, score: tokens.Count(t => WordStarts(x.text, t) || x.text.Contains(t)))).ToList();
        var best = scored.Max(x => x.score);
        return best == 0 ? [] : scored.Where(x => x.score == best).Select(x => x.item).ToList();
    }

    private static int Rank(string text, string query, string[] tokens)
    {
        if (tokens.Length == 0 || text.StartsWith(query, StringComparison.Ordinal)) return 0;
        if (tokens.All(t => WordStarts(text, t))) return 1;
        if (text.Contains(query, StringComparison.Ordinal)) return 2;
        return -1;
    }

    private static bool WordStarts(string text, string token) =>
        text.Split(' ').Any(word => word.StartsWith(token, StringComparison.Ordinal));

    // ---- texts, as DAWA writes them ----

    private static string FloorAndDoor(DawaAddress a)
    {
        var floor = string.IsNullOrWhiteSpace(a.Floor) ? null : a.Floor.Trim().TrimEnd('.') + ".";
        return string.Join(' ', new[] { floor, a.Door }.Where(x => !string.IsNullOrWhiteSpace(x)));
    }

    private static string[] Lines(DawaAddress a, bool withUnit, bool withSupplementalCity)
    {
        var first = $"{a.Road} {a.Number}";
        var unit = withUnit ? FloorAndDoor(a) : "";
        if (unit.Length > 0) first += ", " + unit;
        return new[] { first, withSupplementalCity ? a.SupplementalCity : null, $"{a.PostalCode} {a.PostalName}" }
            .Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x!).ToArray();
    }

    private static string AccessText(DawaAddress a, bool withSupplementalCity) => string.Join(", ", Lines(a, false, withSupplementalCity));
    private static string AddressText(DawaAddress a, bool withSupplementalCity) => string.Join(", ", Lines(a, true, withSupplementalCity));

    // ---- suggestions ----

    private static DawaSuggestion RoadSuggestion(string road) => new()
    {
        Type = Road,
        Text = road + " ",
        SuggestionText = road,
        CaretPosition = road.Length + 1,
        Data = new DawaRoadData { Name = road },
    };

    private DawaSuggestion AccessSuggestion(DawaAddress a, DawaAutocompleteQuery query)
    {
        var text = AccessText(a, query.WithSupplementalCity);
        return new DawaSuggestion
        {
            Type = AccessAddress,
            Text = text,
            SuggestionText = query.MultiLine ? string.Join('\n', Lines(a, false, query.WithSupplementalCity)) : text,
            CaretPosition = text.Length,
            Data = AccessData(a),
        };
    }

    private DawaSuggestion AddressSuggestion(DawaAddress a, DawaAutocompleteQuery query)
    {
        var text = AddressText(a, query.WithSupplementalCity);
        return new DawaSuggestion
        {
            Type = Address,
            Text = text,
            SuggestionText = query.MultiLine ? string.Join('\n', Lines(a, true, query.WithSupplementalCity)) : text,
            CaretPosition = text.Length,
            Data = AddressData(a),
        };
    }

    private DawaAccessAddressData AccessData(DawaAddress a) => new()
    {
        Id = a.AccessAddressId,
        Road = a.Road,
        AddressingRoad = a.Road,
        Number = a.Number,
        SupplementalCity = a.SupplementalCity,
        PostalCode = a.PostalCode,
        PostalName = a.PostalName,
        MunicipalityCode = a.MunicipalityCode,
        Href = $"{_hrefBase}/adgangsadresser/{a.AccessAddressId}",
    };

    private DawaAddressData AddressData(DawaAddress a) => new()
    {
        Id = a.Id,
        AccessAddressId = a.AccessAddressId,
        Road = a.Road,
        AddressingRoad = a.Road,
        Number = a.Number,
        Floor = a.Floor,
        Door = a.Door,
        SupplementalCity = a.SupplementalCity,
        PostalCode = a.PostalCode,
        PostalName = a.PostalName,
        MunicipalityCode = a.MunicipalityCode,
        Href = $"{_hrefBase}/adresser/{a.Id}",
    };
}
