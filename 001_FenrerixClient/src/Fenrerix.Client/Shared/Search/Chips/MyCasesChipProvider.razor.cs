/*
 * Handles the mineSager query key, showing the MyCasesFilter display name of the value under a
 * Mine sager prefix.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Fenrerix.Domain.Core;
using Fenrerix.Shared;

namespace Fenrerix.Client.Shared.Search.Chips;

/// <summary>
/// Search chip for the my cases filter
/// </summary>
public class MyCasesChipProvider : ChipProvider
{
    #region Overrides

    /// <inheritdoc />
    public override bool CanHandleQueryParameter(string queryParam)
    {
        return queryParam == "mineSager";
    }

    /// <inheritdoc />
    public override async Task<Chip> GetChipInfo(string queryValue)
    {
        // Enum.Parse throws on a value it cannot parse as MyCasesFilter; the raw value is kept as
        // Value so the chip can be removed.
        return new Chip
        {
            Prefix = "Mine sager",
            Text = EnumHelper.GetDisplayName(System.Enum.Parse<MyCasesFilter>(queryValue)),
            Value = queryValue,
            IconClass = "fa-light fa-user-tag",
            QueryParameter = "mineSager"
        };
    }

    #endregion
}
