/*
 * Maps a case file and its cards to the client's models and back, pairing types by reflection:
 * each card type with the model type of the same name plus "Model", and each CaseFileModel
 * property with the CaseFile property of the same name, unless CaseFileNames gives another.
 * Outward, a card is copied only when the role may read it, and the model says what that role may
 * change or delete. Inward, ToCaseCard builds a new card and CopyOnto updates a tracked one. Both
 * copy the model's values except the members in NeverFromModel, and Merge reconciles the child
 * item lists.
 */
using System.Collections;
using System.Reflection;
using Fenrerix.Domain;
using Fenrerix.Domain.Accounting;
using Fenrerix.Domain.CaseCards;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Server.CaseFiles;

/// <summary>
/// The case file and its case cards as the client reads them: only the cards the user's case-file role may read,
/// each telling whether the user may change or delete it. And back: a model's values onto a new or a tracked card,
/// never its ids, its case file, its history of transactions or what only the server decides.
/// </summary>
public static class CaseCardMapping
{
    /// <summary>
    /// Only the model properties whose CaseFile counterpart has another name; every other name is
    /// looked up unchanged, because GetValueOrDefault falls back to the name itself. For example,
    /// DispensationRequests is read from DispensationRequestCaseCards.
    /// </summary>
    private static readonly Dictionary<string, string> CaseFileNames = new()
    {
        [nameof(CaseFileModel.DispensationRequests)] = nameof(CaseFile.DispensationRequestCaseCards),
        [nameof(CaseFileModel.DispensationApprovals)] = nameof(CaseFile.DispensationApprovalCaseCards),
    };

    /// <summary>Members a model never sets on a card: keys, links, transactions and what the server decides.</summary>
    private static readonly string[] NeverFromModel =
    [
        nameof(CaseCard.CaseCardId), nameof(CaseCard.CaseFileId), nameof(CaseCard.CaseFile), nameof(CaseCard.CaseCardHeader),
        nameof(CaseCard.LastChangeTransaction), nameof(CaseCard.UserTransactionId),
        nameof(CreditorCaseCard.CreatedTransaction), nameof(CreditorCaseCard.CreatedTransactionId),
        nameof(CreditorCaseCard.ApprovedTransaction), nameof(CreditorCaseCard.ApprovedTransactionId), nameof(CreditorCaseCard.IsDeactivated),
        nameof(FeeApprovalCaseCard.Batch), nameof(FeeApprovalCaseCard.BatchId),
        nameof(InjuredPartyCaseCard.EmployeeUserId), nameof(InjuredPartyCaseCard.EmployeeUser),
        nameof(RepresentativeCaseCard.EmailInvitationStatus), nameof(RepresentativeCaseCard.EmailInvitationToken),
        nameof(RepresentativeCaseCard.EmailInvitationTokenExpiryTime),
        nameof(ExpenseCaseCard.Items), nameof(ReimburseCaseCard.ExpenseItems),
    ];

    /// <summary>The user a representative card grants access to is set by the invitation being accepted, not by the card's form.</summary>
    private static string[] NeverFromModelFor(CaseCard card)
        => card is RepresentativeCaseCard ? [.. NeverFromModel, nameof(RepresentativeCaseCard.UserId)] : NeverFromModel;

    /// <summary>
    /// Scans every type in the models assembly on each call; for example ReviewCaseCard gives
    /// ReviewCaseCardModel. Single throws when no type, or more than one, has that name.
    /// </summary>
    public static Type ModelTypeOf(Type caseCardType)
        => typeof(CaseCardModel).Assembly.GetTypes().Single(x => x.Name == caseCardType.Name + "Model");

    public static CaseFileModel ToModel(this CaseFile caseFile, CaseFileRole role)
    {
        // A case file without a lead insurance company gets Guid.Empty as its company id rather
        // than null.
        var model = new CaseFileModel
        {
            CaseFileId = caseFile.CaseFileId,
            CaseFileNumber = caseFile.CaseFileNumber,
            CaseFileRole = role,
            LossEventType = caseFile.LossEventType,
            InsuranceCompanyId = caseFile.LeadInsuranceCompanyId ?? Guid.Empty,
            CaseClosed = caseFile.CaseClosed,
            InsurancePolicyNumber = caseFile.InsurancePolicyNumber,
            InjuredPartyName = caseFile.InjuredPartyName,
            DamageLocation = caseFile.DamageLocation
        };
        // Model properties with no CaseFile property of the matching name are skipped, so plain
        // values are set only in the initializer above.
        foreach (var property in typeof(CaseFileModel).GetProperties().Where(x => x.CanWrite))
        {
            var source = typeof(CaseFile).GetProperty(CaseFileNames.GetValueOrDefault(property.Name, property.Name));
            if (source == null)
                continue;
            // A single-card property is set only when the card exists and the role may read it;
            // otherwise it keeps the model's default.
            if (typeof(CaseCardModel).IsAssignableFrom(property.PropertyType))
            {
                if (source.GetValue(caseFile) is CaseCard card && card.IsAuthorizedToRead(role))
                    property.SetValue(model, card.ToModel(role));
            }
            else if (source.GetValue(caseFile) is IEnumerable<CaseCard> cards && property.GetValue(model) is IList list
                     && typeof(CaseCardModel).IsAssignableFrom(property.PropertyType.GetGenericArguments()[0]))
            {
                // This branch adds to a list the model already holds: when that property is null,
                // no cards are copied. Cards the role may not read are left out without notice.
                foreach (var card in cards.Where(x => x.IsAuthorizedToRead(role)))
                    list.Add(card.ToModel(role));
            }
        }
        // Built separately, with the same read check, because the creditors are gathered from two
        // kinds of card.
        model.CreditorList = caseFile.ToCreditorList(role);
        return model;
    }

    /// <summary>
    /// Who can be paid: the injured party, always approved, and the creditors on the case (as the domain's
    /// ReimburseCaseCard.GetCreditor reads them).
    /// </summary>
    public static IList<CreditorModel> ToCreditorList(this CaseFile caseFile, CaseFileRole role)
    {
        // The injured party always comes first in the list.
        var list = new List<CreditorModel>();
        if (caseFile.InjuredPartyCaseCard is { } injuredParty && injuredParty.IsAuthorizedToRead(role))
            list.Add(new CreditorModel
            {
                CreditorCaseCardId = injuredParty.CaseCardId, Name = injuredParty.Name, Cpr = injuredParty.Cpr,
                Cvr = injuredParty.Cvr, IsApproved = true
            });
        // Deactivated creditors are still listed, marked with IsDeactivated, so the client decides
        // whether to hide them.
        list.AddRange(caseFile.CreditorCaseCards.Where(x => x.IsAuthorizedToRead(role)).Select(x => new CreditorModel
        {
            CreditorCaseCardId = x.CaseCardId, Name = x.Name, Cpr = x.Cpr, Cvr = x.Cvr, Comment = x.Comment,
            IsForeign = x.IsForeign, IsApproved = x.IsApproved(), IsDeactivated = x.IsDeactivated
        }));
        return list;
    }

    /// <summary>
    /// Either the foreign key or the navigation counts, so a card is approved whether only the id
    /// is loaded or only the transaction object is set.
    /// </summary>
    public static bool IsApproved(this CreditorCaseCard creditor) => creditor.ApprovedTransactionId != null || creditor.ApprovedTransaction != null;

    public static CaseCardModel ToModel(this CaseCard card, CaseFileRole role)
    {
        // The header and the transactions are skipped here because the model holds them in another
        // shape (a string and UserTransactionInfo), which is filled in below.
        var model = card.CopyTo((CaseCardModel)Activator.CreateInstance(ModelTypeOf(card.GetType()))!,
            nameof(CaseCardModel.CaseCardHeader), nameof(CaseCardModel.LastChangeTransaction),
            nameof(CreditorCaseCardModel.CreatedTransaction), nameof(CreditorCaseCardModel.ApprovedTransaction));
        model.CaseCardId = card.CaseCardId;
        // Read through Try, so a header getter that throws NullReferenceException or
        // InvalidOperationException gives an empty header instead of failing the whole case file.
        model.CaseCardHeader = Try(() => card.CaseCardHeader) ?? "";
        model.CaseCardType = card.GetCaseCardType();
        model.AllowAttachments = card.AllowAttachments();
        model.UserIsAllowedToModify = card.IsAuthorizedToModify(role);
        model.UserIsAllowedToDelete = card.IsAuthorizedToDelete(role);
        // ToInfo returns null for a card without a transaction; the ! only silences the compiler,
        // so the model can still hold null.
        model.LastChangeTransaction = card.LastChangeTransaction.ToInfo()!;
        var caseFile = card.CaseFile;
        // Only the first case matching both the card type and the model type runs.
        switch (card, model)
        {
            case (LossEventCaseCard lossEvent, LossEventCaseCardModel lossEventModel):
                // The model's description is read from the undeclared field, the same field
                // CopyOnto writes it back to.
                lossEventModel.LossEventDescription = lossEvent.UndeclaredLossEventDescription;
                break;
            case (CreditorCaseCard creditor, CreditorCaseCardModel creditorModel):
                creditorModel.CreatedTransaction = creditor.CreatedTransaction.ToInfo();
                creditorModel.ApprovedTransaction = creditor.ApprovedTransaction.ToInfo();
                creditorModel.IsApproved = creditor.IsApproved();
                break;
            case (DamageAssessmentCaseCard assessment, DamageAssessmentCaseCardModel assessmentModel):
                // Items are sent in Rank order, which CopyOnto renumbers from the list order on
                // the way back.
                assessmentModel.DamageAssessmentItems = assessment.Items.OrderBy(x => x.Rank)
                    .Select(x => x.CopyTo(new DamageAssessmentItemModel())).ToList();
                // Falls back to the default value when IsApproved throws one of the two exceptions
                // Try catches.
                assessmentModel.IsApproved = Try(assessment.IsApproved);
                // True when any fee-local-assessor card on the case points at this assessment;
                // false when the case file is not loaded.
                assessmentModel.HasFeeLocalAssessor = caseFile?.FeeLocalAssessorCaseCards
                    .Any(x => x.DamageAssessmentCaseCardId == assessment.CaseCardId) ?? false;
                break;
            case (ExpenseCaseCard expense, ExpenseCaseCardModel expenseModel):
                expenseModel.Items = expense.Items.OrderBy(x => x.Rank).Select(x =>
                {
                    var item = x.CopyTo(new ExpenseItemModel());
                    // The item's own reimburse rows win; only without them is the case file
                    // searched for a reimburse card whose expense items carry this item's id.
                    item.ReimburseCaseCardId = x.ReimburseItems?.FirstOrDefault()?.CaseCardId
                        ?? caseFile?.ReimburseCaseCards.FirstOrDefault(r => r.ExpenseItems.Any(i => i.ExpenseItemId == x.ExpenseItemId))?.CaseCardId;
                    return item;
                }).ToList();
                break;
            case (ReimburseCaseCard reimburse, ReimburseCaseCardModel reimburseModel):
                // The batch of the first accounting transaction that has a payment entry for this
                // card gives both dates; both stay null when nothing was paid.
                var batch = caseFile?.AccountingTransactions?
                    .FirstOrDefault(x => x.Entries?.OfType<PaymentAccountingTransactionEntry>().Any(e => e.ReimburseCaseCardId == reimburse.CaseCardId) == true)
                    ?.Batch;
                reimburseModel.SubmittedForPaymentAt = batch?.Created;
                reimburseModel.PaymentProcessedAt = batch?.Completed;
                break;
            case (FeeApprovalCaseCard approval, _):
                // Properties are set by name, so a model type without them is passed over without
                // error.
                model.GetType().GetProperty("SubmittedForPaymentAt")?.SetValue(model, approval.Batch?.Created);
                model.GetType().GetProperty("PaymentProcessedAt")?.SetValue(model, approval.Batch?.Completed);
                break;
            case (FeeReviewCaseCard feeReview, FeeReviewCaseCardModel feeReviewModel):
                // SingleOrDefault throws if two review cards share the referenced id.
                feeReviewModel.ReviewStart = caseFile?.ReviewCaseCards.SingleOrDefault(x => x.CaseCardId == feeReview.ReviewCaseCardId)?.ReviewStart;
                break;
        }
        return model;
    }

    /// <summary>
    /// The user name goes through Try, so a user that is not loaded gives a null name instead of an
    /// exception.
    /// </summary>
    public static UserTransactionInfo? ToInfo(this UserTransaction? transaction) => transaction == null
        ? null
        : new UserTransactionInfo
        {
            UserTransactionId = transaction.UserTransactionId,
            UserId = transaction.UserId,
            Timestamp = transaction.Timestamp,
            UserName = Try(() => transaction.User?.GetUserName())
        };

    /// <summary>
    /// A new case card of the model's type, with the model's values.
    /// </summary>
    public static CaseCard ToCaseCard(this CaseCardModel model, Guid caseFileId)
    {
        // The reverse of ModelTypeOf: the card type is the model's type name without "Model".
        var cardType = typeof(CaseCard).Assembly.GetTypes().Single(x => x.Name + "Model" == model.GetType().Name);
        var card = (CaseCard)Activator.CreateInstance(cardType)!;
        card.CaseFileId = caseFileId;
        // A client-made id is kept, which lets MoveTemporaryOntoCardsAsync find the temporary
        // attachments uploaded under that id; an empty id gets a new one.
        card.CaseCardId = model.CaseCardId == Guid.Empty ? Guid.NewGuid() : model.CaseCardId;
        // No added callback is passed, because a new card's items are inserted along with the card
        // itself.
        model.CopyOnto(card);
        // ExpenseItems is in NeverFromModel, so it is copied here, with each row tied to this card
        // and case file and given a new id when the model's id is empty.
        if ((card, model) is (ReimburseCaseCard reimburse, ReimburseCaseCardModel reimburseModel))
            foreach (var item in reimburseModel.ExpenseItems ?? [])
            {
                var expenseItem = item.CopyTo(new ReimburseExpenseItem());
                expenseItem.CaseFileId = caseFileId;
                expenseItem.CaseCardId = card.CaseCardId;
                if (expenseItem.ReimburseItemId == Guid.Empty)
                    expenseItem.ReimburseItemId = Guid.NewGuid();
                reimburse.ExpenseItems.Add(expenseItem);
            }
        if (card is RepresentativeCaseCard representative)
            RepresentativeInvitation.NewToken(representative);
        return card;
    }

    /// <summary>
    /// The model's values onto a new or a tracked card: the plain values, then what is named differently or kept apart
    /// (the items of an assessment or an expense, an assessment's completion, an undeclared loss event's own fields).
    /// New child rows of a tracked card are handed to <paramref name="added"/>, for the context to insert them.
    /// </summary>
    public static void CopyOnto(this CaseCardModel model, CaseCard card, Action<object>? added = null)
    {
        // With no callback, new child rows are only added to the card's lists.
        added ??= _ => { };
        // Representative cards also keep their UserId.
        model.CopyTo(card, NeverFromModelFor(card));
        switch (card, model)
        {
            case (LossEventCaseCard lossEvent, LossEventCaseCardModel lossEventModel):
                // Declared or undeclared, exactly one set of fields is kept: a declared event
                // clears the undeclared type, date and description, while an undeclared one drops
                // the link to a loss event and takes the model's own three values.
                if (lossEventModel.IsDeclared)
                {
                    lossEvent.UndeclaredLossEventType = null;
                    lossEvent.UndeclaredLossEventDate = null;
                    lossEvent.UndeclaredLossEventDescription = null;
                }
                else
                {
                    lossEvent.LossEventId = null;
                    lossEvent.LossEvent = null;
                    lossEvent.UndeclaredLossEventType = lossEventModel.LossEventType;
                    lossEvent.UndeclaredLossEventDate = lossEventModel.LossEventDate;
                    lossEvent.UndeclaredLossEventDescription = lossEventModel.LossEventDescription;
                }
                break;
            case (DamageAssessmentCaseCard assessment, DamageAssessmentCaseCardModel assessmentModel):
                // Ranks follow the model's list order and are written into the model items before
                // they are merged: three items get ranks 1, 2 and 3.
                foreach (var (item, rank) in assessmentModel.DamageAssessmentItems.Select((x, i) => (x, i + 1)))
                    item.Rank = rank;
                Merge(assessment, assessment.Items, assessmentModel.DamageAssessmentItems,
                    x => x.DamageAssessmentItemId, x => x.DamageAssessmentItemId, (x, id) => x.DamageAssessmentItemId = id,
                    (x, cardId) => { x.CaseFileId = card.CaseFileId; x.CaseCardId = cardId; }, added);
                // A null IsCompleted counts as not completed.
                assessment.SetCompletedAsync(assessmentModel.IsCompleted ?? false);
                break;
            case (ExpenseCaseCard expense, ExpenseCaseCardModel expenseModel):
                foreach (var (item, rank) in expenseModel.Items.Select((x, i) => (x, i + 1)))
                    item.Rank = rank;
                Merge(expense, expense.Items, expenseModel.Items,
                    x => x.ExpenseItemId, x => x.ExpenseItemId, (x, id) => x.ExpenseItemId = id,
                    (x, cardId) => { x.CaseFileId = card.CaseFileId; x.CaseCardId = cardId; }, added,
                    locked: x => x.ReimburseItems?.Any() == true
                                 || expense.CaseFile?.ReimburseCaseCards.Any(r => r.ExpenseItems.Any(i => i.ExpenseItemId == x.ExpenseItemId)) == true);
                break;
        }
    }

    /// <summary>
    /// A card's child rows after the model's: rows kept by id are updated in place (the context tracks them), new rows
    /// added, missing rows removed. Locked rows (an expense line already paid out) stay as they are.
    /// </summary>
    private static void Merge<TItem, TModelItem>(CaseCard card, IList<TItem> items, IEnumerable<TModelItem>? models,
        Func<TItem, Guid> id, Func<TModelItem, Guid> modelId, Action<TItem, Guid> setId, Action<TItem, Guid> setOwner,
        Action<object> added, Func<TItem, bool>? locked = null) where TItem : new()
    {
        // Without a lock rule, every row may be removed or updated.
        locked ??= _ => false;
        var modelList = (models ?? []).ToList();
        var keep = modelList.Select(modelId).ToHashSet();
        // Copied to a list first because rows are removed from the collection being filtered;
        // locked rows stay even when the model omits them.
        foreach (var item in items.Where(x => !keep.Contains(id(x)) && !locked(x)).ToList())
            items.Remove(item);
        foreach (var itemModel in modelList)
        {
            // An empty model id never matches, so that model item always becomes a new row.
            var item = items.FirstOrDefault(x => id(x) == modelId(itemModel) && modelId(itemModel) != Guid.Empty);
            // The model's values for a locked row are ignored.
            if (item != null && locked(item))
                continue;
            var isNew = item == null;
            item ??= new TItem();
            // The owner ids are skipped in the copy and set by setOwner below, so the model cannot
            // move a row to another card.
            itemModel!.CopyTo(item, "CaseFileId", "CaseCardId");
            if (id(item) == Guid.Empty)
                setId(item, Guid.NewGuid());
            setOwner(item, card.CaseCardId);
            // Rows that already existed are tracked, so they are neither added again nor reported.
            if (!isNew)
                continue;
            items.Add(item);
            added(item);
        }
    }

    /// <summary>
    /// Only NullReferenceException and InvalidOperationException become the default value; any
    /// other exception still propagates.
    /// </summary>
    private static T? Try<T>(Func<T> value)
    {
        try
        {
            return value();
        }
        catch (Exception e) when (e is NullReferenceException or InvalidOperationException)
        {
            return default;
        }
    }
}
