/*
 * Turns a "flow" query value into a chip showing the display name of the parsed SelectFlow member;
 * a value Enum.Parse rejects faults the returned task.
 */
using Fenrerix.Domain.Core;
using Fenrerix.Shared;

namespace Fenrerix.Client.Shared.Search.Chips;

public class CaseFlowChipProvider : ChipProvider
{
    public override bool CanHandleQueryParameter(string queryParam) => queryParam == "flow";

    public override async Task<Chip> GetChipInfo(string queryValue)
    {
        return new Chip()
        {
            Prefix = "Klager og tilsyn",
            Text = Enum.Parse<SelectFlow>(queryValue).GetDisplayName(),
            Value = queryValue,
            IconClass = "fa-light fa-comment-question",
            QueryParameter = "flow",
        };
    }
}
