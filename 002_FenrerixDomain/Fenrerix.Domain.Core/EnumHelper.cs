/*
 * Turns enum values into a name for code and a Danish name for people. The value name is plain
 * ToString. The display name is read through reflection from a FenrerixDisplayName attribute on
 * the matching enum field, and falls back to the value name. Descriptors bundle the value with
 * both names, for lists and pickers.
 */
using System.Reflection;

namespace Fenrerix.Domain.Core;

public record EnumDescriptor<T>(T Value, string Name, string DisplayName);

public static class EnumHelper
{
    public static string GetValueName<T>(this T value) where T : struct, Enum => value.ToString();

    /// <summary>
    /// A combination of flags that has no declared member has no field of that name, so it falls
    /// back to ToString, for example "InjuredParty, Caseworker".
    /// </summary>
    public static string GetDisplayName<T>(this T value) where T : struct, Enum
        => typeof(T).GetField(value.ToString())?.GetCustomAttribute<FenrerixDisplayNameAttribute>()?.DisplayName
           ?? value.ToString();

    public static string? GetDisplayNameOrNull<T>(T? value) where T : struct, Enum
        => value?.GetDisplayName();

    /// <summary>
    /// The display names of the flags set in a flags value, comma-separated.
    /// </summary>
    public static string? GetDisplayNamesOrNull<T>(T? value) where T : struct, Enum
        => value == null
            ? null
            : string.Join(", ", Enum.GetValues<T>()
                .Where(x => Convert.ToInt64(x) != 0 && value.Value.HasFlag(x))
                .Select(x => x.GetDisplayName()));

    public static EnumDescriptor<T> GetEnumDescriptor<T>(T value) where T : struct, Enum
        => new(value, value.GetValueName(), value.GetDisplayName());

    public static IEnumerable<EnumDescriptor<T>> GetEnumDescriptors<T>() where T : struct, Enum
        => Enum.GetValues<T>().Select(GetEnumDescriptor);

    /// <summary>
    /// The CSS variable holding the colour of a case file role.
    /// </summary>
    public static string ColorVar(this CaseFileRole role) => $"--role-{role.GetValueName().ToLowerInvariant()}";

    /// <summary>
    /// Sorts by the underlying number, so the declaration order in DamageType is the sort order.
    /// </summary>
    public static int GetSortOrder(this DamageType damageType) => (int)damageType;
}
