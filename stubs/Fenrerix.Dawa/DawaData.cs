// Stands in for Dataforsyningen/DAWA (the Danish address service), which cannot be reached here:
// the municipalities and addresses the stand-in serves, read once from dawa-data.json (embedded in this assembly).
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Fenrerix.Dawa;

/// <summary>A municipality as DAWA's /kommuner gives it.</summary>
public sealed class DawaMunicipality
{
    [JsonPropertyName("kode")] public string Code { get; init; } = "";
    [JsonPropertyName("navn")] public string Name { get; init; } = "";
}

/// <summary>
/// One address (DAWA "adresse": a unit with floor and door, or the whole access address when it has none).
/// Addresses with the same <see cref="AccessAddressId"/> belong to one access address ("adgangsadresse").
/// </summary>
public sealed class DawaAddress
{
    [JsonPropertyName("id")] public Guid Id { get; init; }
    [JsonPropertyName("adgangsadresseid")] public Guid AccessAddressId { get; init; }
    [JsonPropertyName("vejnavn")] public string Road { get; init; } = "";
    [JsonPropertyName("husnr")] public string Number { get; init; } = "";
    [JsonPropertyName("etage")] public string? Floor { get; init; }
    [JsonPropertyName("dør")] public string? Door { get; init; }
    [JsonPropertyName("supplerendebynavn")] public string? SupplementalCity { get; init; }
    [JsonPropertyName("kommunekode")] public string MunicipalityCode { get; init; } = "";
    [JsonPropertyName("postnr")] public string PostalCode { get; init; } = "";
    [JsonPropertyName("postnrnavn")] public string PostalName { get; init; } = "";
}

/// <summary>The stand-in's data: municipalities and addresses, addresses in a natural order.</summary>
public sealed class DawaData
{
    private static readonly Lazy<DawaData> Embedded = new(() =>
    {
        using var stream = typeof(DawaData).Assembly.GetManifestResourceStream("Fenrerix.Dawa.dawa-data.json")
                           ?? throw new InvalidOperationException("dawa-data.json is not embedded in Fenrerix.Dawa.");
        return Load(stream);
    });

    /// <summary>The data shipped with the stand-in (dawa-data.json).</summary>
    public static DawaData Default => Embedded.Value;

    public IReadOnlyList<DawaMunicipality> Municipalities { get; }
    public IReadOnlyList<DawaAddress> Addresses { get; }

    public DawaData(IEnumerable<DawaMunicipality> municipalities, IEnumerable<DawaAddress> addresses)
    {
        Municipalities = municipalities.OrderBy(x => x.Code, StringComparer.Ordinal).ToList();
        Addresses = addresses
            .OrderBy(x => x.Road, StringComparer.OrdinalIgnoreCase)
            .ThenBy(x => LeadingNumber(x.Number))
            .ThenBy(x => x.Number, StringComparer.OrdinalIgnoreCase)
            .ThenBy(x => x.PostalCode, StringComparer.Ordinal)
            .ThenBy(x => FloorOrder(x.Floor))
            .ThenBy(x => x.Door, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    public static DawaData Load(Stream json)
    {
        var file = JsonSerializer.Deserialize<DataFile>(json) ?? new DataFile();
        return new DawaData(file.Municipalities, file.Addresses);
    }

    private static int LeadingNumber(string number) =>
        int.TryParse(new string(number.TakeWhile(char.IsDigit).ToArray()), out var n) ? n : int.MaxValue;

    private static int FloorOrder(string? floor) => floor?.ToLowerInvariant() switch
    {
        null or "" => -2,
        "kl" => -1,
        "st" => 0,
        var f => int.TryParse(f, out var n) ? n : 100,
    };

    private sealed class DataFile
    {
        [JsonPropertyName("kommuner")] public List<DawaMunicipality> Municipalities { get; init; } = [];
        [JsonPropertyName("adresser")] public List<DawaAddress> Addresses { get; init; } = [];
    }
}
