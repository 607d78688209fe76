/*
 * Code-behind for a Razor component showing an injured-party case card, with an injected case card
 * CRUD service and a public edit command.
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Shared;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.CaseCards;

public partial class InjuredPartyDisplayCard
    : CaseCardComponent<InjuredPartyCaseCardModel>
{
    [Inject] ICaseCardCrudApi<InjuredPartyCaseCardModel> CaseCardCrudApi { get; set; } = null!;
    public DelegateCommand EditCommand = new();
}
