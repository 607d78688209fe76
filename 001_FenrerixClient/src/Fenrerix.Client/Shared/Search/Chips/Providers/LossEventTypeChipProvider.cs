/*
 * Turns a "haendelseType" query value into a chip showing the display name of the parsed
 * LossEventType member; a value Enum.Parse rejects faults the returned task.
 */
using Fenrerix.Domain.Core;

namespace Fenrerix.Client.Shared.Search.Chips;

public class LossEventTypeChipProvider : ChipProvider
{
    public override bool CanHandleQueryParameter(string queryParam) => queryParam == "haendelseType";

    public override async Task<Chip> GetChipInfo(string queryValue)
    {
        return new Chip()
        {
            Prefix = "Hændelsestype",
            Text = Enum.Parse<LossEventType>(queryValue).GetDisplayName(),
            Value = queryValue,
            IconClass = "fa-light fa-cloud-bolt-sun",
            QueryParameter = "haendelseType",
        };
    }
}
