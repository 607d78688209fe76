/*
 * Turns a "skadetype" query value into a chip showing the display name of the parsed DamageType
 * member; a value Enum.Parse rejects faults the returned task.
 */
using Fenrerix.Domain.Core;

namespace Fenrerix.Client.Shared.Search.Chips;

public class DamageTypeChipProvider : ChipProvider
{
    public override bool CanHandleQueryParameter(string queryParam) => queryParam == "skadetype";

    public override async Task<Chip> GetChipInfo(string queryValue)
    {
        return new Chip()
        {
            Prefix = "Skadetype",
            Text = Enum.Parse<DamageType>(queryValue).GetDisplayName(),
            Value = queryValue,
            IconClass = "fa-light fa-house-chimney-crack",
            QueryParameter = "skadetype",
        };
    }
}
