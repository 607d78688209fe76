namespace Fenrerix.Domain.Core;

public static class DanishZipCodes
{
    /// <summary>
    /// Whether a zip code is in a list of comma-separated zip codes or zip-code ranges, e.g. "2630, 2640-2655, 2662".
    /// </summary>
    public static bool IsZipWithinZipCodeList(string zipCode, string zipCodeList)
    {
        if (!int.TryParse(zipCode?.Trim(), out var zip))
            return false;
        return zipCodeList
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(x => x.Split('-', StringSplitOptions.TrimEntries))
            .Any(range => int.Parse(range[0]) <= zip && zip <= int.Parse(range[^1]));
    }
}
