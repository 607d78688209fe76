/*
 * Generic contract for creating, reading, changing, deleting and listing one kind of case card,
 * where every operation is scoped by the id of the case file that holds the card.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fenrerix.Models.CaseCards;

public interface ICaseCardCrudApi<T> where T : CaseCardModel
{
    /// <summary>
    /// Both ids are needed because each card is addressed inside its case file.
    /// </summary>
    Task<T> GetAsync(Guid caseFileId, Guid caseCardId);

    Task ModifyAsync(Guid caseFileId, T caseCardModel);

    /// <summary>
    /// Returns the id of the newly added card.
    /// </summary>
    Task<Guid> AddAsync(Guid caseFileId, T caseCardModel);

    Task DeleteAsync(Guid caseFileId, Guid caseCardId);

    Task<IEnumerable<T>> GetAllAsync(Guid caseFileId);
}
