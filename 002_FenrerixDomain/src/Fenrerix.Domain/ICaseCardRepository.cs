using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

/// <summary>
/// Repository over case cards of one concrete type T. Change tracking is exposed through IsAdded,
/// IsDeleted and the original property values.
/// </summary>
public interface ICaseCardRepository<T> where T : CaseCard
{
    public IQueryable<T> GetCaseCards();
    public void Add(T caseCard);
    public void Delete(T caseCard);
    public void Modify(T caseCard);

    /// <summary>
    /// EF will return null if the property has not been modified. Always null when not modified.
    /// </summary>
    public TProperty? GetOriginalPropertyValue<TProperty>(T caseCard, string propertyName);
    public bool IsAdded(T caseCard);
    public bool IsDeleted(T caseCard);
    /// <summary>
    /// Queries from here are not tracked, so changes to the results are not picked up by Modify.
    /// </summary>
    IQueryable<T> AsNoTracking { get; }

    /// <summary>
    /// Used to get the temporal history of a caseCard by caseCardId.
    /// </summary>
    public Task<List<EntityPeriod<T>>> GetTemporalAllByCaseCardIdAsync(Guid caseCardId);
    
    /// <summary>
    /// Used to get all attachments linked to a caseCard by caseCardId, including attachments linked to earlier versions.
    /// </summary>
    public Task<IList<EntityPeriod<Attachment>>> GetTemporalAllAttachmentsByCaseCardAsync(Guid caseFileId, Guid caseCardId);

    /// <summary>
    /// A default interface member, callable only through an ICaseCardRepository reference. It maps
    /// T to its CaseCardType.
    /// </summary>
    public CaseCardType GetCaseCardType()
    {
        return CaseCardExtensions.GetCaseCardTypeFromType(typeof(T));
    }
}
