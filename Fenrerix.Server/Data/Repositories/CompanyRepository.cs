/*
 * Lists every company, whatever its type, and creates new ones.
 */
using Fenrerix.Domain;

namespace Fenrerix.Server.Data;

public class CompanyRepository(FenrerixDbContext db) : ICompanyRepository
{
    public IQueryable<Company> GetAll() => db.Companies;

    public Company Add(string name, string cvrNumber, bool isActive, string address, string city, string postalCode, string phoneNumber)
    {
        // Add always creates an InsuranceCompany, stores it under that discriminator value, and
        // only stages it until the caller saves.
        var company = new InsuranceCompany
        {
            Name = name,
            CvrNumber = cvrNumber,
            IsActive = isActive,
            Address = address,
            City = city,
            PostalCode = postalCode,
            PhoneNumber = phoneNumber
        };
        db.Companies.Add(company);
        return company;
    }
}
