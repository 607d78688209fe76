namespace Fenrerix.Models;

/// <summary>An address chosen in the address search; the same members as the address part of DamageLocationCaseCardModel.</summary>
public class AddressModel
{
    public Guid? AccessAddressId { get; set; }
    public string? Address { get; set; }
    public string? City { get; set; }
    public string? PostalCode { get; set; }
    public string? Country { get; set; }
    public string? MunicipalityCode { get; set; }
}
