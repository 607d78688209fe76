/*
 * Maps case-card ids to the card components that registered themselves. A later registration with
 * the same id replaces the earlier one, and lookups return ComponentBase, which callers must cast.
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.CaseCards;

public class CaseCardLocator
{
    private readonly IDictionary<Guid, ComponentBase> _caseCardComponents =
        new Dictionary<Guid, ComponentBase>();

    public void AddPageCard<T>(CaseCardComponent<T> caseCard)
        where T : CaseCardModel
    {
        _caseCardComponents[caseCard.CaseCard.CaseCardId] = caseCard;
    }

    public void Clear()
    {
        _caseCardComponents.Clear();
    }

    public bool TryGetCaseCardComponent(Guid caseCardId, out ComponentBase component)
    {
        return _caseCardComponents.TryGetValue(caseCardId, out component);
    }
}
