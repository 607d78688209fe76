/*
 * Wraps a deferred command on one case card with a message, so the work can be handed on to an
 * IRemedyService later for a given page.
 */
using Fenrerix.Client.Pages.CaseFilePages;
using Fenrerix.Domain.Core;

namespace Fenrerix.Client.Services;

public class CardCommandRemedy<TPage, TCard> : IRemedy
  where TPage : CaseFilePageBase
{
  private readonly Guid _caseCardId;
  private readonly Func<TCard, Task> _cardCommand;

  public string ActionMessage { get; }

  public CardCommandRemedy(string message, Guid caseCardId, Func<TCard, Task> cardCommand)
  {
    ActionMessage = message;
    _caseCardId = caseCardId;
    _cardCommand = cardCommand;
  }

  public Task Execute(CaseFilePageBase page, IRemedyService remedyService)
  {
    // The stored card id and command pass through unchanged, with TPage and TCard choosing the
    // generic ExecuteCardRemedy.
    return remedyService.ExecuteCardRemedy<TPage, TCard>(page, _caseCardId, _cardCommand);
  }
}
