using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models.DataAnnotations;

/// <summary>
/// Validation attribute that passes only when the value is enumerable and yields at least one item,
/// so a null value or an empty list fails.
/// </summary>
public class RequiredListNotEmptyAttribute : ValidationAttribute
{
    public override bool IsValid(object? value)
    {
        return value is System.Collections.IEnumerable enumerable && enumerable.GetEnumerator().MoveNext();
    }
}
