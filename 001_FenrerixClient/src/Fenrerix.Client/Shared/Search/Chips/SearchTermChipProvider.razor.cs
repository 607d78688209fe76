/*
 * Handles the term query key, showing the decoded search text while keeping the encoded value for
 * removal.
 */
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

namespace Fenrerix.Client.Shared.Search.Chips;

/// <summary>
/// Search chip for the search term
/// </summary>
public class SearchTermChipProvider : ChipProvider
{
    #region Overrides

    /// <inheritdoc />
    public override bool CanHandleQueryParameter(string queryParam)
    {
        return queryParam == "term";
    }

    /// <inheritdoc />
    public override async Task<Chip> GetChipInfo(string queryValue)
    {
        // Text is URL-decoded for display, so a%20b shows as "a b", while Value stays encoded for
        // ChipsPanel to match.
        return new Chip
        {
            Prefix = "Term",
            Text = WebUtility.UrlDecode(queryValue),
            Value = queryValue,
            IconClass = "fa-light fa-magnifying-glass",
            QueryParameter = "term"
        };
    }

    #endregion
}
