/*
 * Case card for the loss assessment of one damaged object. It owns a list of priced items and
 * refers to a damaged-object card by id, reading that card's title and damage type back through
 * the parent CaseFile. Read access is built as a static expression tree, which IsAuthorizedToRead
 * compiles and runs against this instance. Only local assessors modify or delete the card, and
 * approval is derived from the case file's caseworker approval cards.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using LinqKit;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.CaseCards;

[CaseCardType(CaseCardType.DamageAssessment)]
public class DamageAssessmentCaseCard : CaseCard
{
    public IList<DamageAssessmentItem> Items { get; set; } = new List<DamageAssessmentItem>();
    public DamageAssessmentCaseCard(bool isCompleted)
    {
        IsCompleted = isCompleted;
    }

    public DamageAssessmentCaseCard (){}

    [Required]
    public Guid DamagedObjectCaseCardId { get; set; }

    /// <summary>
    /// Null when no damaged-object card in the case file matches, and SingleOrDefault throws if two
    /// share the id; CaseFile must be loaded.
    /// </summary>
    public string? Title => CaseFile.DamagedObjectCaseCards
            .SingleOrDefault(x => x.CaseCardId == DamagedObjectCaseCardId)
            ?.Title;

    public override string CaseCardHeader => "Skadesopgørelse: " + Title;

    [Required]
    public DateTimeOffset InspectionDate { get; set; }

    [Required]
    public bool VatIncluded { get; set; }

    public bool IsCompleted { get; private set; }
    public Task SetCompletedAsync(bool isCompleted)
    {
        IsCompleted = isCompleted;

        return Task.CompletedTask;
    }

    public static Expression<Func<DamageAssessmentCaseCard, bool>> IsAuthorizedToReadExpression(CaseFileRole caseFileRole)
    {
        switch (caseFileRole)
        {
            case CaseFileRole.InjuredParty:

                // An injured party sees the assessment only once a hearing card or a caseworker
                // approval card in the same case file references this card's id.
                return cc => cc.CaseFile.InjuredPartyAssessmentHearingCaseCards.Any(x => x.DamageAssessmentCaseCardId == cc.CaseCardId)
                    || cc.CaseFile.CaseWorkerAssessmentApprovalCaseCards.Any(x => x.DamageAssessmentCaseCardId == cc.CaseCardId);
            case  CaseFileRole.Administrator:
            case CaseFileRole.Caseworker:
            case CaseFileRole.SuperVisor:
            case CaseFileRole.LocalAssessor:
                return _ => true;
        }

        return _ => false;
    }

    public override bool IsAuthorizedToRead(CaseFileRole caseFileRole)
    {
        // Builds and compiles a fresh expression on each call, then evaluates it in memory against
        // this card.
        return IsAuthorizedToReadExpression(caseFileRole).Compile()(this);
    }

    public override bool IsAuthorizedToModify(CaseFileRole caseFileRole)
    {
        return caseFileRole == CaseFileRole.LocalAssessor;
    }

    public override bool IsAuthorizedToDelete(CaseFileRole caseFileRole)
    {
        return caseFileRole == CaseFileRole.LocalAssessor;
    }

    public override bool AllowAttachments()
    {
        return true;
    }

    /// <summary>
    /// Sum of each item's loss, and zero for an empty list.
    /// </summary>
    public decimal TotalLossAmount => Items.Sum(x => x.ItemLoss);

    /// <summary>
    /// Single throws if the referenced damaged-object card is missing or duplicated, whereas Title
    /// above yields null.
    /// </summary>
    public DamageType DamageType => CaseFile.DamagedObjectCaseCards.Single(x => x.CaseCardId == DamagedObjectCaseCardId).DamageType;

    public bool IsApproved() => CaseFile.CaseWorkerAssessmentApprovalCaseCards.Any(x => x.DamageAssessmentCaseCardId == CaseCardId && x.IsApproved);
}
