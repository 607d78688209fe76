/*
 * Keeps one search-parameter string in memory; set overwrites it and get returns the last value,
 * or null before any set.
 */
namespace Fenrerix.Client.Services;
public class SearchParametersService
{
    private string? _searchParameters;

    public string? GetSearchParameters()
    {
        return _searchParameters;
    }

    public void SetSearchParameters(string? newParameters)
    {
        _searchParameters = newParameters;
    }
}
