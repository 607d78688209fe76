/*
 * Handles the mineSagerFrist query key, turning its value into a Danish sentence about cases whose
 * deadline falls within that many days.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

namespace Fenrerix.Client.Shared.Search.Chips;

/// <summary>
/// Search chip for the deadline for cases
/// </summary>
public class MyCasesDeadlineChipProvider : ChipProvider
{
    #region Overrides

    /// <inheritdoc />
    public override bool CanHandleQueryParameter(string queryParam)
    {
        return queryParam == "mineSagerFrist";
    }

    /// <inheritdoc />
    public override async Task<Chip> GetChipInfo(string queryValue)
    {
        // The value is inserted unparsed, so mineSagerFrist=14 reads as within 14 days.
        return new Chip
        {
            Prefix = "Mine sager",
            Text = $"Sager med fristudløb indenfor {queryValue} dage",
            Value = queryValue,
            IconClass = "fa-light fa-user-tag",
            QueryParameter = "mineSagerFrist"
        };
    }

    #endregion
}
