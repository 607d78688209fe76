/*
 * Queries insurance companies either with or without the inactive ones. It also adds a company
 * from its registration and contact details and returns the new company.
 */
using System.Linq;

namespace Fenrerix.Domain;

public interface IInsuranceCompanyRepository
{
    IQueryable<InsuranceCompany> GetAllIncludingInactive();
    IQueryable<InsuranceCompany> GetAllActive();
    InsuranceCompany Add(string name, string cvrNumber, bool isActive, string address, string city, 
        string postalCode, string phoneNumber, string email, string website);
}
