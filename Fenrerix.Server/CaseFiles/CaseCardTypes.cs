using System.Collections;
using System.Reflection;
using Fenrerix.Domain;
using Fenrerix.Domain.CaseCards;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Server.CaseFiles;

/// <summary>
/// The domain's case-card types as the API names them (URL segment = card type name less "CaseCard", as the client's
/// model name less "CaseCardModel"), and where each type hangs on its case file: a single card or a list of cards.
/// </summary>
public static class CaseCardTypes
{
    private static readonly Dictionary<string, Type> BySegmentName = CaseCardExtensions.GetCaseCardTypes()
        .ToDictionary(x => x.Name[..^nameof(CaseCard).Length], StringComparer.OrdinalIgnoreCase);

    private static readonly Dictionary<Type, PropertyInfo> Navigations = CaseCardExtensions.GetCaseCardTypes()
        .ToDictionary(x => x, x => typeof(CaseFile).GetProperties().Single(p =>
            p.PropertyType == x || p.PropertyType.IsGenericType && p.PropertyType.GetGenericArguments()[0] == x));

    /// <summary>
    /// Cards that may still be added and changed when the case is closed: the case completion itself (to reopen),
    /// complaints, reviews, internal notes and the fees and their approvals, which follow the closing.
    /// </summary>
    private static readonly HashSet<Type> ChangeableInClosedCase =
    [
        typeof(CaseCompletionCaseCard), typeof(ComplaintCaseCard), typeof(ReviewCaseCard), typeof(InternalNotesCaseCard),
        typeof(FeeCaseFileCaseCard), typeof(FeeCaseFileApprovalCaseCard), typeof(FeeLocalAssessorCaseCard),
        typeof(FeeLocalAssessorApprovalCaseCard), typeof(FeeReviewCaseCard), typeof(FeeReviewApprovalCaseCard),
        typeof(FeeSiteSurveyCaseCard), typeof(FeeSiteSurveyApprovalCaseCard),
    ];

    public static Type? BySegment(string segment) => BySegmentName.GetValueOrDefault(segment);

    public static Type ModelTypeOf(Type cardType) => CaseCardMapping.ModelTypeOf(cardType);

    public static bool MayChangeWhenClosed(Type cardType) => ChangeableInClosedCase.Contains(cardType);

    /// <summary>Whether the case file holds at most one card of the type.</summary>
    public static bool IsSingle(Type cardType) => Navigations[cardType].PropertyType == cardType;

    /// <summary>The case file's cards of the type.</summary>
    public static IEnumerable<CaseCard> CardsOf(CaseFile caseFile, Type cardType)
        => Navigations[cardType].GetValue(caseFile) switch
        {
            CaseCard card => [card],
            IEnumerable cards => cards.Cast<CaseCard>(),
            _ => []
        };

    /// <summary>
    /// Hangs a new card on its case file, so the card's members that read the case file see it and its siblings.
    /// Answers how to take it off again (putting back a single card it replaced).
    /// </summary>
    public static Action Attach(CaseFile caseFile, CaseCard card)
    {
        var navigation = Navigations[card.GetType()];
        card.CaseFile = caseFile;
        card.CaseFileId = caseFile.CaseFileId;
        if (navigation.PropertyType == card.GetType())
        {
            var replaced = navigation.GetValue(caseFile);
            navigation.SetValue(caseFile, card);
            return () => navigation.SetValue(caseFile, replaced);
        }
        var cards = (IList)navigation.GetValue(caseFile)!;
        cards.Add(card);
        return () => cards.Remove(card);
    }

    public static void Detach(CaseFile caseFile, CaseCard card)
    {
        var navigation = Navigations[card.GetType()];
        if (navigation.PropertyType == card.GetType())
            navigation.SetValue(caseFile, null);
        else
            ((IList)navigation.GetValue(caseFile)!).Remove(card);
    }

    /// <summary>
    /// The domain's own rule for adding a card where it has one (a static IsAuthorizedToCreateAsync, as payouts have);
    /// otherwise whoever may change such a card may add it.
    /// </summary>
    public static async Task<bool> IsAuthorizedToAdd(CaseCard card, CaseFileRole role)
    {
        var create = card.GetType().GetMethod("IsAuthorizedToCreateAsync", BindingFlags.Public | BindingFlags.Static,
            [typeof(Guid), typeof(CaseFileRole)]);
        if (create != null)
            return await (Task<bool>)create.Invoke(null, [card.CaseFileId, role])!;
        return card.IsAuthorizedToModify(role);
    }

    /// <summary>The domain event of the card's concrete type, e.g. CaseCardAddedEvent&lt;CreditorCaseCard&gt;.</summary>
    public static IDomainEvent Event(Type openEventType, CaseCard card, params object?[] more)
        => (IDomainEvent)Activator.CreateInstance(openEventType.MakeGenericType(card.GetType()), [card, .. more])!;
}
