/*
 * Turns a "taksator" query value, a user id, into a chip whose text is that user's name from
 * IUserService.
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Services;

namespace Fenrerix.Client.Shared.Search.Chips;

public class LocalAssessorChipProvider : ChipProvider
{
    public override bool CanHandleQueryParameter(string queryParam) => queryParam == "taksator";

    public override async Task<Chip> GetChipInfo(string queryValue)
    {
        return new Chip()
        {
            Prefix = "Taksator",
            Text = await GetText(queryValue),
            Value = queryValue,
            IconClass = "fa-light fa-magnifying-glass-dollar",
            QueryParameter = "taksator",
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
        var laInfo = await UserService.GetUserInfoAsync(Guid.Parse(queryValue));
        return laInfo?.Name ?? "Ukendt";
    }
}
