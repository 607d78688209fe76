using System.Reflection;

namespace Fenrerix.Domain.Core;

public static class EnumHelper
{
    public static string GetValueName<T>(this T value) where T : struct, Enum => value.ToString();

    public static string GetDisplayName<T>(this T value) where T : struct, Enum
        => typeof(T).GetField(value.ToString())?.GetCustomAttribute<FenrerixDisplayNameAttribute>()?.DisplayName
           ?? value.ToString();
}
