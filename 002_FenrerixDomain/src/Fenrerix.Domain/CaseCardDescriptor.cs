/*
 * Lightweight reference to a case card by file id, card id and type, plus a user transaction id
 * and a period window.
 */
using System;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public class CaseCardDescriptor
{
    public CaseCardDescriptor()
    {
    }

    /// <summary>
    /// Copies the ids and resolves the type from the card's attribute; UserTransactionId and both
    /// period values keep their defaults.
    /// </summary>
    public CaseCardDescriptor(CaseCard caseCard)
    {
        this.CaseFileId = caseCard.CaseFileId;
        this.CaseCardId = caseCard.CaseCardId;
        this.CaseCardType = caseCard.GetCaseCardType();
    }
    
    public Guid CaseFileId { get; set; }
    public Guid CaseCardId { get; set; }
    public CaseCardType CaseCardType { get; set; }
    public Guid UserTransactionId { get; set; }
    
    public DateTime PeriodStart { get; set; }
    
    public DateTime PeriodEnd { get; set; }
}
