/*
 * Kinds of company. None comes first and is therefore the default value.
 */
namespace Fenrerix.Domain;

public enum CompanyType
{
    None, 
    Tenant,
    InsuranceCompany
}
