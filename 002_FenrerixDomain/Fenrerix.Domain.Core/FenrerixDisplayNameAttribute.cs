namespace Fenrerix.Domain.Core;

/// <summary>
/// The Danish name shown for an enum value or a member.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
public class FenrerixDisplayNameAttribute(string displayName) : Attribute
{
    public string DisplayName { get; } = displayName;
}
