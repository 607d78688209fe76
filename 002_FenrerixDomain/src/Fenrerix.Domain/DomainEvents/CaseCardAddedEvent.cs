using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.DomainEvents;

/// <summary>
/// Generic over the card type, so each concrete card type yields its own closed event type.
/// </summary>
public class CaseCardAddedEvent<T> : IDomainEvent where T : CaseCard
{
    public T CaseCard { get; }

    /// <summary>
    /// The role of the user that created the case card.
    /// May be null is the case file is also being created.
    /// </summary>
    public CaseFileRole? AddingRole  { get; }

    public CaseCardAddedEvent(T caseCard, CaseFileRole? addingRole)
    {
        CaseCard = caseCard;
        AddingRole = addingRole;
    }
}

/// <summary>
/// Carries only the deleted card; unlike the added event, there is no role.
/// </summary>
public class CaseCardDeletedEvent<T> : IDomainEvent where T : CaseCard
{
    public T CaseCard { get; }

    public CaseCardDeletedEvent(T caseCard)
    {
        CaseCard = caseCard;
    }
}

public class CaseCardModifiedEvent<T> : IDomainEvent where T : CaseCard
{
    public CaseCardModifiedEvent(T caseCard)
    {
        CaseCard = caseCard;
    }

    public T CaseCard { get; }
}
