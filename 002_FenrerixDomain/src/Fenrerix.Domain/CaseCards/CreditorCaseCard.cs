/*
 * Creditor record in a case file: a name, an optional CPR or CVR number, a postal address, and the
 * user transactions that created and approved it. Its header shows whether the creditor is
 * foreign, private or a company, and whether it is deactivated or awaiting approval. It can export
 * its address as PostalAddress or NameAndAddress values.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.CaseCards;

[CaseCardType(CaseCardType.Creditor)]
public class CreditorCaseCard : CaseCard
{
    [Required, StringLength(256)]
    public string Name { get; set; }

    [StringLength(10)]
    public string Cpr { get; set; }

    [StringLength(8)]
    public string Cvr { get; set; }
    
    [StringLength(256)]
    public string Comment { get; set; }
    [StringLength(50)]
    public string Address { get; set; }
    [StringLength(25)]
    public string City { get; set; }
    /// <summary>
    /// Null or empty passes; otherwise the whole value must be exactly four digits.
    /// </summary>
    [StringLength(4), RegularExpression(@"\d{4}")]
    public string PostalCode { get; set; }
    [StringLength(60)]
    public string Country { get; set; }
    public bool IsForeign { get; set; }
    public Guid? CreatedTransactionId { get; set; }
    public UserTransaction CreatedTransaction { get; set; }
    public Guid? ApprovedTransactionId { get; set; }
    public UserTransaction ApprovedTransaction { get; set; }
    public bool IsDeactivated { get; set; }

    /// <summary>
    /// IsForeign is checked before Cvr, and an empty Cvr means private. A non-foreign, active,
    /// approved creditor with a Cvr gets "Virksomhedskreditor: Name", since that label has no
    /// trailing space. Deactivation is checked before approval, and approval is judged from the
    /// ApprovedTransaction navigation, not its id, so that navigation must be loaded.
    /// </summary>
    public override string CaseCardHeader =>
        $"{(IsForeign ? "Udenlandsk " : string.IsNullOrEmpty(Cvr) ? "Privat " : "Virksomheds")}kreditor: {Name}" +
        $"{(IsDeactivated ? " (Deaktiveret)" : ApprovedTransaction == null ? " (Afventer godkendelse)" : "")}";

    public override bool IsAuthorizedToRead(CaseFileRole caseFileRole)
    {
        return (CaseFileRole.Administrator |
                CaseFileRole.Caseworker |
                CaseFileRole.LocalAssessor |
                CaseFileRole.InjuredParty |
                CaseFileRole.Caseworker).HasFlag(caseFileRole);
    }

    public override bool IsAuthorizedToModify(CaseFileRole caseFileRole)
    {
        return caseFileRole == CaseFileRole.Caseworker;
    }

    public override bool IsAuthorizedToDelete(CaseFileRole caseFileRole)
    {
        return caseFileRole == CaseFileRole.Caseworker;
    }

    public override bool AllowAttachments() => false;

    /// <summary>
    /// Builds a new value from the card's current address fields on each call.
    /// </summary>
    public PostalAddress GetPostalAddress()
    {
        return new PostalAddress
        {
            Address = Address,
            PostalCode = PostalCode,
            City = City,
            Country = Country
        };
    }

    public NameAndAddress GetNameAndAddress()
    {
        return new NameAndAddress
        {
            Name = Name,
            Address = GetPostalAddress()
        };
    }
}
