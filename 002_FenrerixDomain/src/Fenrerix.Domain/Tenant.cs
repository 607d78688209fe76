namespace Fenrerix.Domain;

/// <summary>
/// Represents the organisation that can participate on the platform. Also named the data owner.
/// </summary>
public class Tenant : Company
{
    /// <summary>
    /// Determines if the tenant is directly serving persons that can file a claim.
    /// </summary>
    public bool IsOwner { get; set; }

}
