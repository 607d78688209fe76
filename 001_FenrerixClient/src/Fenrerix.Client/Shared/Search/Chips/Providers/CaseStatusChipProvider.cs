/*
 * Turns a "sagsstatus" query value into a chip showing the display name of the parsed
 * CaseStatusFilter member; a value Enum.Parse rejects faults the returned task.
 */
using Fenrerix.Domain.Core;
using Fenrerix.Shared;

namespace Fenrerix.Client.Shared.Search.Chips;

public class CaseStatusChipProvider : ChipProvider
{
    public override bool CanHandleQueryParameter(string queryParam) => queryParam == "sagsstatus";

    public override async Task<Chip> GetChipInfo(string queryValue)
    {
        return new Chip()
        {
            Prefix = "Sagsstatus",
            Text = Enum.Parse<CaseStatusFilter>(queryValue).GetDisplayName(),
            Value = queryValue,
            IconClass = "fa-light fa-wave-pulse",
            QueryParameter = "sagsstatus",
        };
    }
}
