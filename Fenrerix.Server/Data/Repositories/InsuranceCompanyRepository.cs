/*
 * Lists insurance companies, either all of them or only the active ones, and creates new ones.
 */
using Fenrerix.Domain;

namespace Fenrerix.Server.Data;

public class InsuranceCompanyRepository(FenrerixDbContext db) : IInsuranceCompanyRepository
{
    public IQueryable<InsuranceCompany> GetAllIncludingInactive() => db.InsuranceCompanies;

    /// <summary>
    /// The IsActive filter runs in the database query, so inactive companies are not loaded.
    /// </summary>
    public IQueryable<InsuranceCompany> GetAllActive() => db.InsuranceCompanies.Where(x => x.IsActive);

    public InsuranceCompany Add(string name, string cvrNumber, bool isActive, string address, string city,
        string postalCode, string phoneNumber, string email, string website)
    {
        // The new company is tracked as Added and returned, and it reaches the database only when
        // the caller saves.
        var company = new InsuranceCompany
        {
            Name = name,
            CvrNumber = cvrNumber,
            IsActive = isActive,
            Address = address,
            City = city,
            PostalCode = postalCode,
            PhoneNumber = phoneNumber,
            EmailAddress = email,
            Website = website
        };
        db.InsuranceCompanies.Add(company);
        return company;
    }
}
