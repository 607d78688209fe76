/*
 * Turns a "sagsbehandler" query value, a user id, into a chip whose text is that user's name from
 * IUserService.
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Services;

namespace Fenrerix.Client.Shared.Search.Chips;

public class CaseworkerChipProvider : ChipProvider
{
    public override bool CanHandleQueryParameter(string queryParam) => queryParam == "sagsbehandler";

    public override async Task<Chip> GetChipInfo(string queryValue)
    {
        return new Chip() 
        {
            Prefix = "Sagsbehandler",
            Text = await GetText(queryValue),
            Value = queryValue,
            IconClass = "fa-light fa-clipboard-list",
            QueryParameter = "sagsbehandler",
        };
    }

    [Inject] 
    private IUserService UserService { get; set; } = null!;

    /// <summary>
    /// Guid.Parse throws FormatException for a non-GUID value; a null user or a null name gives
    /// "Ukendt".
    /// </summary>
    private async Task<string> GetText(string queryValue)
    {
        var caseworkerInfo = await UserService.GetUserInfoAsync(Guid.Parse(queryValue));
        return caseworkerInfo?.Name ?? "Ukendt";
    }
}
