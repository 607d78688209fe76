namespace Fenrerix.Shared;

/// <summary>An address chosen in the address picker (from the Danish address service, DAWA), handed over from JS.</summary>
public class ResultAddress
{
    public string? AccessAddressId { get; set; }
    public string? Road { get; set; }
    public string? Number { get; set; }
    public string? Floor { get; set; }
    public string? Door { get; set; }
    public string? SupplementalCity { get; set; }
    public string? Postal { get; set; }
    public string? City { get; set; }
    public string? MunicipalityCode { get; set; }
}
