namespace Fenrerix.Domain.Core;

/// <summary>
/// Stands for "the undeclared loss events of a loss event type" where a loss event id is expected, e.g. in search filters.
/// </summary>
public static class UndeclaredLossEventGuidHelper
{
    private const string Prefix = "ffffffff-0000-0000-0000-";

    public static Guid GetUndeclaredGuid(LossEventType lossEventType) => Guid.Parse($"{Prefix}{(int)lossEventType:D12}");

    public static bool IsUndeclared(this Guid guid) => guid.ToString().StartsWith(Prefix);

    public static LossEventType? GetUndeclaredType(this Guid guid)
        => guid.IsUndeclared() ? (LossEventType)int.Parse(guid.ToString()[Prefix.Length..]) : null;
}
