/*
 * Expense case card holding a list of expense items, tied to one damage assessment card by id and
 * optionally to a creditor card. Both its damage type and its read permission are delegated to
 * that assessment card through the parent CaseFile, so reading an expense follows the assessment's
 * rules. Only caseworkers may modify or delete it.
 */
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.CaseCards;

[CaseCardType(CaseCardType.Expense)]
public class ExpenseCaseCard : CaseCard
{
    [Required]
    public string? Title { get; set; }

    [Required]
    public Guid? DamageAssessmentCaseCardId { get; set; } = null;

    public Guid? CreditorCaseCardId { get; set; } = null;
    /// <summary>
    /// Single throws when DamageAssessmentCaseCardId matches no assessment card or matches more
    /// than one.
    /// </summary>
    public DamageType DamageType => CaseFile.DamageAssessmentCaseCards.Single(x => x.CaseCardId == DamageAssessmentCaseCardId).DamageType;

    public override string CaseCardHeader => EnumHelper.GetDisplayName(GetCaseCardType()) + ": " + Title;

    public override bool IsAuthorizedToRead(CaseFileRole caseFileRole)
    {
        return CaseFile.DamageAssessmentCaseCards.Single(x => x.CaseCardId == DamageAssessmentCaseCardId).IsAuthorizedToRead(caseFileRole);
    }

    public override bool IsAuthorizedToModify(CaseFileRole caseFileRole)
    {
        return caseFileRole == CaseFileRole.Caseworker;
    }

    public override bool IsAuthorizedToDelete(CaseFileRole caseFileRole)
    {
        return caseFileRole == CaseFileRole.Caseworker;
    }

    public override bool AllowAttachments()
    {
        return true;
    }

    public ExpenseCaseCard() {}

    public IList<ExpenseItem> Items { get; set; } = new List<ExpenseItem>();
}

/// <summary>
/// One expense line of an ExpenseCaseCard, keyed like assessment items. Expense may be null, and
/// ReimburseItems links reimbursements made against this line.
/// </summary>
public class ExpenseItem
{
    public Guid CaseFileId { get; set; }

    public Guid CaseCardId { get; set; }

    public Guid ExpenseItemId { get; set; }

    [StringLength(30)]
    public string Category { get; set; } = string.Empty;

    [StringLength(80)]
    [Required(AllowEmptyStrings = true)]
    public string Description { get; set; } = string.Empty;

    public decimal? Expense { get; set; }

    public int Rank { get; set; }

    public ICollection<ReimburseExpenseItem>? ReimburseItems { get; set; }
}
