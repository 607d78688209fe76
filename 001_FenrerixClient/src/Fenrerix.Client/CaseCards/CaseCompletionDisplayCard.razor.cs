/*
 * Code-behind for the case completion display card, which exposes an edit command and shows the
 * card's status as its display name.
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Commands;
using Fenrerix.Models;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.CaseFile;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.CaseCards;

public partial class CaseCompletionDisplayCard
{
    [Inject] private ICaseCardCrudApi<CaseCompletionCaseCardModel> CaseCardCrudApi { get; set; } = null!;

    public DelegateCommand EditCommand { get; } = new();

    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();
    }
    
    /// <summary>
    /// The null check on CaseCard means the label is the empty string when no card is set.
    /// </summary>
    private string IsApprovedString => CaseCard?.Status.GetDisplayName() ?? "";
}
