/*
 * Extension-method forms of the string null, empty and whitespace checks, usable on nullable
 * strings.
 */
namespace Fenrerix.Domain.Core;

public static class StringExtensions
{
    public static bool IsNullOrWhiteSpace(this string? value) => string.IsNullOrWhiteSpace(value);

    public static bool IsNullOrEmpty(this string? value) => string.IsNullOrEmpty(value);
}
