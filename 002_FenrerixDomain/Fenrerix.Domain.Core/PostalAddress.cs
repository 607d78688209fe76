/*
 * Two plain postal-address holders, where NameAndAddress pairs a name with a PostalAddress.
 */
namespace Fenrerix.Domain.Core;

public class PostalAddress
{
    public string Address { get; set; }
    public string PostalCode { get; set; }
    public string City { get; set; }
    public string Country { get; set; }
}

public class NameAndAddress
{
    public string Name { get; set; }
    public PostalAddress Address { get; set; }
}
