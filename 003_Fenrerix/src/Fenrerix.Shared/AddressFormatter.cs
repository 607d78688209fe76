namespace Fenrerix.Shared;

public static class AddressFormatter
{
    /// <summary>
    /// The Danish one-line address without postal code and city: "Vejnavn 12, 1. th, Suppl.by".
    /// Parts that are missing are left out with their separators.
    /// </summary>
    public static string FormatAddress(string? road, string? number, string? floor, string? door, string? supplementalCity)
    {
        var street = Join(" ", road, number);
        var floorAndDoor = Join(" ", string.IsNullOrWhiteSpace(floor) ? null : floor.Trim().TrimEnd('.') + ".", door);
        return Join(", ", street, floorAndDoor, supplementalCity);
    }

    private static string Join(string separator, params string?[] parts) =>
        string.Join(separator, parts.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x!.Trim()));
}
