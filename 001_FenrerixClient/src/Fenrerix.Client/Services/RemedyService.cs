/*
 * Runs remedy commands against the page that is showing now. A page command runs when the page
 * matches the requested type; a card command also needs the page to find the card by Id and for
 * that card to match.
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Pages.CaseFilePages;
using System;
using System.Threading.Tasks;

namespace Fenrerix.Client.Services;
public class RemedyService : IRemedyService
{
    private readonly NavigationManager _navigationManager;

    public RemedyService(NavigationManager navigationManager)
    {
        _navigationManager = navigationManager;
    }

    public async Task ExecutePageRemedy<TPage>(IComponent page, Func<TPage, Task> pageCommand) where TPage : CaseFilePageBase
    {
        // Any type mismatch throws instead of navigating.
        if (page is TPage casePage)
            await pageCommand.Invoke(casePage);
        else
            throw new NotImplementedException("Not implemented: stack the remedy command, navigate to the correct page and let the page execute the stacked command");
        
    }

    public async Task ExecuteCardRemedy<TPage, TCard>(IComponent page, Guid caseCardId, Func<TCard, Task> cardCommand)
        where TPage : CaseFilePageBase
    {
        // All three checks must pass in order: page type, card lookup by Id, then card type;
        // failing any one throws.
        if (page is TPage casePage && casePage.CaseCardLocator.TryGetCaseCardComponent(caseCardId, out var card) && card is TCard caseCard)
            await cardCommand.Invoke(caseCard);
        else
            throw new NotImplementedException("Not implemented: stack the remedy command, navigate to the correct page and let the page execute the stacked command");
    }
}
