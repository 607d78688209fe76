/*
 * Moves insurance companies between the domain and the administration models: two read mappings,
 * and ApplyTo, which writes an edited model back with trimming and blank-to-null normalisation.
 */
using Fenrerix.Domain;
using Fenrerix.Models;
using Fenrerix.Shared;

namespace Fenrerix.Server.Controllers;

public static partial class Mapping
{
    public static InsuranceCompanyModel ToModel(this InsuranceCompany company) => new()
    {
        InsuranceCompanyId = company.CompanyId,
        Name = company.Name,
        CvrNumber = company.CvrNumber,
        Address = company.Address,
        City = company.City,
        PostalCode = company.PostalCode,
        PhoneNumber = company.PhoneNumber,
        EmailAddress = company.EmailAddress,
        Website = company.Website,
        IsActive = company.IsActive
    };

    /// <summary>
    /// Takes any Company, so the short info also works for companies held as the base type;
    /// CvrNumber becomes Cvr.
    /// </summary>
    public static InsuranceCompanyInfo ToInsuranceCompanyInfo(this Company company) => new()
    {
        InsuranceCompanyId = company.CompanyId,
        Name = company.Name,
        Cvr = company.CvrNumber
    };

    /// <summary>
    /// What the administrator may change on an insurance company (all but its id).
    /// </summary>
    public static void ApplyTo(this InsuranceCompanyModel model, InsuranceCompany company)
    {
        // Name and CVR number are required: the ! assumes the model was validated, and a null here
        // throws at Trim.
        company.Name = model.Name!.Trim();
        company.CvrNumber = model.CvrNumber!.Trim();
        // Optional fields go through Blank, so "  " is stored as null and " x " as "x".
        company.Address = Blank(model.Address);
        company.City = Blank(model.City);
        company.PostalCode = Blank(model.PostalCode);
        company.PhoneNumber = Blank(model.PhoneNumber);
        company.EmailAddress = Blank(model.EmailAddress);
        company.Website = Blank(model.Website);
        company.IsActive = model.IsActive;

        static string? Blank(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }
}
