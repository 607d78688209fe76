/*
 * Domain event carrying the RepresentativeCaseCard of a representative who was accepted.
 */
namespace Fenrerix.Domain.DomainEvents;

public class RepresentativeAcceptedEvent : IDomainEvent
{
    public RepresentativeCaseCard RepresentativeCaseCard { get; }

    public RepresentativeAcceptedEvent(RepresentativeCaseCard caseCard)
    {
        RepresentativeCaseCard = caseCard;
    }
}
