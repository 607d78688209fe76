/*
 * Turns a "haendelse" query value, a loss-event GUID, into a chip whose text joins an event type's
 * display name and a title with " > ".
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Services;
using Fenrerix.Domain.Core;

namespace Fenrerix.Client.Shared.Search.Chips;

public class LossEventChipProvider : ChipProvider
{
    public override bool CanHandleQueryParameter(string queryParam) => queryParam == "haendelse";

    public override async Task<Chip> GetChipInfo(string queryValue)
    {
        return new Chip()
        {
            Prefix = "Hændelse",
            Text = await GetText(queryValue),
            Value = queryValue,
            IconClass = "fa-light fa-cloud-bolt-sun",
            QueryParameter = "haendelse",
        };
    }
    
    [Inject] 
    private ILossEventService LossEventService { get; set; } = null!;

    private async Task<string> GetText(string queryValue)
    {
        var guid = Guid.Parse(queryValue);
        // Undeclared GUIDs are labelled from their undeclared type alone, that type's display name
        // followed by " > Uerklærede hændelser", and ILossEventService is not called; any other
        // GUID is looked up.
        if (guid.IsUndeclared())
        {
            return guid.GetUndeclaredType()!.Value.GetDisplayName() + " > Uerklærede hændelser";
        }
        var laInfo = await LossEventService.GetLossEventsInfoAsync(guid);
        return laInfo.LossEventType.GetDisplayName() + " > " + laInfo.Title;
    }
}
