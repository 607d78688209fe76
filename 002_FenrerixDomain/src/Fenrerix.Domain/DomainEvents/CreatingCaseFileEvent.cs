/*
 * Domain event carrying the CaseFile while it is being created.
 */
using Fenrerix.Domain;

namespace Fenrerix.Domain.DomainEvents;

public class CreatingCaseFileEvent : IDomainEvent
{
    public CaseFile CaseFile { get; }

    public CreatingCaseFileEvent(CaseFile caseFile)
    {
        CaseFile = caseFile;
    }
}
