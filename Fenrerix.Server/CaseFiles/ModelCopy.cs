/*
 * Copies the readable public instance properties of any object onto the same-named settable
 * properties of a target, by reflection. Each value passes through TryConvert, which handles
 * nullable wrapping, rebuilds lists element by element and copies nested class objects into fresh
 * instances. A value that cannot be converted, or whose getter throws, is skipped and the target
 * keeps its own value.
 */
using System.Collections;
using System.Reflection;

namespace Fenrerix.Server.CaseFiles;

/// <summary>
/// Copies the values of same-named properties from one object to another: between a domain case card and its model,
/// converting nullable and non-nullable values and copying lists of child rows (e.g. items) element by element.
/// </summary>
public static class ModelCopy
{
    public static T CopyTo<T>(this object source, T target, params string[] except)
    {
        // Indexers are left out, and GroupBy keeps the first of any same-named properties, such as
        // a base property redeclared with new, so that ToDictionary never meets a duplicate key.
        var sourceProperties = source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(x => x.CanRead && x.GetIndexParameters().Length == 0)
            .GroupBy(x => x.Name)
            .ToDictionary(x => x.Key, x => x.First());
        foreach (var property in target!.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            // Skips target properties without a public setter, names listed in except, and names
            // the source does not have.
            if (property.SetMethod is not { IsPublic: true } || except.Contains(property.Name)
                || !sourceProperties.TryGetValue(property.Name, out var sourceProperty))
                continue;
            object? value;
            try
            {
                value = sourceProperty.GetValue(source);
            }
            catch (TargetInvocationException)
            {
                continue; // a computed value that needs what is not loaded or not there
            }
            if (TryConvert(value, property.PropertyType, out var converted))
                property.SetValue(target, converted);
        }
        return target;
    }

    private static bool TryConvert(object? value, Type type, out object? result)
    {
        result = null;
        var underlying = Nullable.GetUnderlyingType(type) ?? type;
        // Null converts only to a reference type or a Nullable; for example, null into int fails
        // and is skipped, while null into int? sets null.
        if (value == null)
            return !type.IsValueType || underlying != type;
        if (underlying.IsInstanceOfType(value))
        {
            result = value;
            return true;
        }
        // A string is an IEnumerable of char, so it is excluded here. The element type is the
        // target's first generic argument, and elements that fail to convert are dropped from the
        // new list.
        if (value is IEnumerable items and not string && underlying.IsGenericType)
        {
            var elementType = underlying.GetGenericArguments()[0];
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType))!;
            foreach (var item in items)
                if (TryConvert(item, elementType, out var element))
                    list.Add(element);
            result = list;
            // Succeeds only where a List fits the target type, for example List, IList or
            // IEnumerable of the element type.
            return underlying.IsInstanceOfType(list);
        }
        if (underlying.IsClass && underlying != typeof(string) && value.GetType().IsClass
            && underlying.GetConstructor(Type.EmptyTypes) != null)
        {
            // Nested objects are copied recursively into a new instance of the target's own type.
            result = value.CopyTo(Activator.CreateInstance(underlying)!);
            return true;
        }
        return false;
    }
}
