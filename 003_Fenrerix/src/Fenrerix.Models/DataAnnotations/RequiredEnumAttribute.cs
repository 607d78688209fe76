/*
 * Validation attribute that treats null, or an enum whose numeric value is 0 (the default for an
 * unset field), as missing.
 */
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models.DataAnnotations;

public class RequiredEnumAttribute : ValidationAttribute
{
    public override bool IsValid(object? value)
    {
        if(value is null)
        {
            return false;
        }
        else
        {
            // Unboxing to int needs an int or an int-backed enum.
            return (int)value != 0;
        }
    }
}
