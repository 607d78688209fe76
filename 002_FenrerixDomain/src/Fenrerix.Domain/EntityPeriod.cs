namespace Fenrerix.Domain;

/// <summary>
/// One version of T together with the time window in which it was current.
/// </summary>
public class EntityPeriod<T>
{
    /// <summary>
    /// Represents the period where the <see cref="Entity"/> was the current version in the database. Period is closed.
    /// </summary>
    public DateTime PeriodStart { get; set; }
    
    /// <summary>
    /// Represents the period where the <see cref="Entity"/> was the current version in the database. Period is closed.
    /// </summary>
    public DateTime PeriodEnd { get; set; }
    public T Entity { get; set; } = default!;
}
