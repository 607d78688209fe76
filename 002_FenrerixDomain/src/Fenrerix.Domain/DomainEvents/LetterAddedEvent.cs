/*
 * Domain event that hands a newly added Letter to its handlers.
 */
using Fenrerix.Domain;

namespace Fenrerix.Domain.DomainEvents;

public class LetterAddedEvent : IDomainEvent
{
    public Letter Letter { get; }
    
    public LetterAddedEvent(Letter letter)
    {
        Letter = letter;
    }
}
