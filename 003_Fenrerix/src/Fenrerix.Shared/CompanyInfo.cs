/*
 * Two small transfer shapes: a company by id and name, and an insurance company that also carries
 * its Cvr.
 */
namespace Fenrerix.Shared;

public class CompanyInfo
{
    public Guid CompanyId { get; set; }
    public string? Name { get; set; }
}

public class InsuranceCompanyInfo
{
    public Guid InsuranceCompanyId { get; set; }
    public string? Name { get; set; }
    public string? Cvr { get; set; }
}
