// Stand-in for the Microsoft.Fast.Components.FluentUI package, which NuGet does not serve here: only what Fenrerix.Client uses.
namespace Microsoft.Fast.Components.FluentUI;

/// <summary>Easing of FluentHorizontalScroll's animated scroll; the client uses only EaseInOut.</summary>
public enum ScrollEasing
{
    EaseInOut,
}
