/*
 * Company record filled through its constructor, whose parameters come in the order id, name, CVR
 * number, unlike the property order.
 */
using System;

namespace Fenrerix.Models;

public class CompanyModel
{
    public Guid CompanyId { get; set; }
    public string? CvrNumber { get; set; }
    public string? Name { get; set; }

    public CompanyModel(Guid companyId, string? name, string? cvrNumber)
    {
        CompanyId = companyId;
        CvrNumber = cvrNumber;
        Name = name;
    }
}
