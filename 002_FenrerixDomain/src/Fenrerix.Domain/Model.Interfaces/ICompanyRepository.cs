/*
 * Queries companies and creates one from its name, CVR number, active flag and contact details.
 */
using System.Linq;

namespace Fenrerix.Domain;

public interface ICompanyRepository
{
    IQueryable<Company> GetAll();
    Company Add(string name, string cvrNumber, bool isActive, string address, string city, string postalCode, string phoneNumber);
}
