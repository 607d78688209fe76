/*
 * Lookup helpers for single-element searches over queries and in-memory sequences, plus small
 * filtering utilities. Each lookup takes at most two matches, which is enough to tell none,
 * exactly one and more than one apart without reading the rest of the source. TrySingle signals
 * absence by returning false and throws when there are duplicates. SingleOrThrow signals absence
 * by throwing either the exception from a caller-supplied factory or a not-found exception.
 */
using System.Linq.Expressions;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public static class LinqExtensions
{
    /// <summary>
    /// Where and Take(2) are composed into the query, so the provider returns at most two rows.
    /// </summary>
    public static bool TrySingle<T>(this IQueryable<T> source, Expression<Func<T, bool>> predicate, out T item)
    {
        using var enumerator = source.Where(predicate).Take(2).GetEnumerator();
        if (!enumerator.MoveNext())
        {
            item = default!;
            return false;
        }
        
        item = enumerator.Current;
        
        // A second element means the predicate is not unique, and that is treated as an error
        // rather than a miss.
        if (!enumerator.MoveNext()) return true;
        
        throw new InvalidOperationException("TrySingle sequence contains more than one element");
    }
    
    public static bool TrySingle<T>(this IEnumerable<T> source, Func<T, bool> predicate, out T item)
    {
        using var enumerator = source.Where(predicate).Take(2).GetEnumerator();
        if (!enumerator.MoveNext())
        {
            item = default!;
            return false;
        }
        
        item = enumerator.Current;
        
        if (!enumerator.MoveNext()) return true;
        
        throw new InvalidOperationException("TrySingle sequence contains more than one element");
    }
    
    /// <summary>
    /// Uses an always-true predicate, so this tests whether the whole sequence holds exactly one
    /// element. An empty sequence returns false and sets item to default.
    /// </summary>
    public static bool TrySingle<T>(this IEnumerable<T> source, out T item)
    {
        return source.TrySingle(_ => true, out item);
    }

    /// <summary>
    /// The query runs through the synchronous ToList, and the method awaits nothing before
    /// returning its result.
    /// </summary>
    public static async Task<T> SingleOrThrowAsync<T>(this IQueryable<T> source, Expression<Func<T, bool>> predicate, Func<Exception>? exception = null)
    {
        var list = source.Where(predicate).Take(2).ToList();
        // With two matches, list.Single throws InvalidOperationException. With none, the factory's
        // exception is thrown, or SytenexNotFoundException if no factory is given or the factory
        // returns null.
        return list.Count == 0
            ? throw exception?.Invoke() ?? new SytenexNotFoundException("Item not found")
            : list.Single();
    }

    /// <remarks>
    /// Throws <see cref="SytenexNotFoundException"/> if item is not found. 
    /// </remarks>
    public static T SingleOrThrow<T>(this IQueryable<T> source, Expression<Func<T, bool>> predicate, Func<Exception>? exception = null)
    {
        var list = source.Where(predicate).Take(2).ToList();
        return list.Count == 0
            ? throw exception?.Invoke() ?? new SytenexNotFoundException("Item not found")
            : list.Single();
    }
    
    /// <remarks>
    /// Throws <see cref="SytenexNotFoundException"/> if item is not found. 
    /// </remarks>
    public static T SingleOrThrow<T>(this IEnumerable<T> source, Func<T, bool> predicate, Func<Exception>? exception = null)
    {
        var list = source.Where(predicate).Take(2).ToList();
        return list.Count == 0
            ? throw exception?.Invoke() ?? new SytenexNotFoundException("Item not found")
            : list.Single();
    }

    /// <summary>
    /// Appends only a non-null item; for a non-nullable value type the check always passes, so the
    /// item is always appended.
    /// </summary>
    public static IEnumerable<T> AddIfNotNull<T>(this IEnumerable<T> list, T item)
    {
        return item is not null ? list.Append(item) : list;
    }

    /// <summary>
    /// Used in case there is a need to filter permissions without a complete enumeration.
    /// </summary>
    public static IEnumerable<T> WhereIsAuthorizedToRead<T>(this IEnumerable<T> list, CaseFileRole caseFileRole) where T : CaseCard
    {
        // Filtering is deferred until the result is enumerated, and each item decides through its
        // own IsAuthorizedToRead.
        return list.Where(x => x.IsAuthorizedToRead(caseFileRole));
    }
}
