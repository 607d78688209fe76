/*
 * Treats a null sequence like an empty one when testing for items.
 */
namespace Fenrerix.Domain.Core;

public static class IListExtensions
{
    public static bool IsNullOrEmpty<T>(this IEnumerable<T>? list) => list == null || !list.Any();
}
