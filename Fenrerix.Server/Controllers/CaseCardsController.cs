/*
 * Serves every case card type through generic endpoints, mapping the route segment to a card type
 * and its model type through CaseCardTypes. Each action starts with Load, which yields the case
 * file, the user's role and any refusal. Writes then pass the JSON body through Read to get a
 * validated model. Changes share the request's DbContext and the current user's transaction, and
 * domain events are queued while the work is done. SaveAndDispatch then saves, dispatches the
 * events and saves again. Creditor approval and deactivation share ChangeCreditor, and both status
 * endpoints share DamageTypeStatusOf.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using Fenrerix.Domain;
using Fenrerix.Domain.CaseCards;
using Fenrerix.Domain.Core;
using Fenrerix.Domain.DomainEvents;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Server.Authentication;
using Fenrerix.Server.CaseFiles;
using Fenrerix.Server.Data;
using Fenrerix.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Fenrerix.Server.Controllers;

/// <summary>
/// Every kind of case card through one set of endpoints, the segment naming the card type (model name less
/// "CaseCardModel"): list, read, add, change and delete, as the domain's IsAuthorizedToRead/Modify/Delete allow the
/// user's case-file role. Beside them what the cards need: approving and deactivating creditors, an assessment's
/// category totals, and the case's loss and reimbursement status per damage type.
/// </summary>
[ApiController]
[Authorize]
[Route("api/CaseFiles/{caseFileId:guid}")]
public class CaseCardsController(
    ICaseFileService caseFileService,
    ICurrentUserTransaction currentUserTransaction,
    IDomainEventService domainEventService,
    CurrentUser currentUser,
    FenrerixDbContext db,
    IOptions<JsonOptions> jsonOptions) : ControllerBase, ICreditorCaseCardController
{
    [HttpGet("{segment}")]
    public async Task<IActionResult> GetAll(Guid caseFileId, string segment)
    {
        var (caseFile, role, refusal) = await Load(caseFileId);
        if (refusal != null)
            return refusal;
        if (CaseCardTypes.BySegment(segment) is not { } type)
            return UnknownType(segment);
        // The list is typed by the card's model type, not by CaseCardModel, so System.Text.Json
        // writes each element with all the properties of that model type rather than only the base
        // ones.
        var models = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(CaseCardTypes.ModelTypeOf(type)))!;
        // Cards the role may not read are left out of the list; they do not refuse the request.
        foreach (var card in CaseCardTypes.CardsOf(caseFile!, type).Where(x => x.IsAuthorizedToRead(role)))
            models.Add(card.ToModel(role));
        return new JsonResult(models);
    }

    [HttpGet("{segment}/{caseCardId:guid}")]
    public async Task<IActionResult> Get(Guid caseFileId, string segment, Guid caseCardId)
    {
        var (caseFile, role, refusal) = await Load(caseFileId);
        if (refusal != null)
            return refusal;
        if (CaseCardTypes.BySegment(segment) is not { } type)
            return UnknownType(segment);
        // An unknown type or a missing card answers 404 before an unreadable card answers 403.
        if (Find(caseFile!, type, caseCardId) is not { } card)
            return CardNotFound();
        if (!card.IsAuthorizedToRead(role))
            return Forbidden("Du har ikke adgang til dette kort.");
        return new JsonResult(card.ToModel(role));
    }

    /// <summary>Adds a card from its model, with the files the user uploaded in its form; answers the new card's id.</summary>
    [HttpPost("{segment}")]
    public async Task<IActionResult> Add(Guid caseFileId, string segment, [FromBody] JsonElement body, [FromServices] Attachments.AttachmentStore attachments)
    {
        var (caseFile, role, refusal) = await Load(caseFileId);
        if (refusal != null)
            return refusal;
        if (CaseCardTypes.BySegment(segment) is not { } type)
            return UnknownType(segment);
        if (Read(body, type, out var model) is { } invalid)
            return invalid;
        // Only a non-empty id is checked, and it clashes with a card of any type on the case.
        if (model!.CaseCardId != Guid.Empty && caseFile!.CaseCards.Any(x => x.CaseCardId == model.CaseCardId))
            return Conflict("Kortet findes allerede.");

        var card = model.ToCaseCard(caseFile!.CaseFileId);
        SetCompletionDate(card);
        // The rule is taken before the card is attached, so it judges the case without the new
        // card.
        var rule = CaseCardRules.RefusalToAdd(type, caseFile);
        // Attaching lets the authorization see the card inside its case; the returned undo takes
        // it off again when the add is refused.
        var undo = CaseCardTypes.Attach(caseFile, card);
        var authorized = await IsAuthorizedToAdd(card, role);
        if (authorized != true || rule != null)
        {
            undo();
            // Authorization is judged before the rule. Null (the check threw) answers 400 and
            // false answers 403; only an authorized card with a rule reaches Conflict(rule).
            return authorized switch
            {
                null => BadRequest("Kortet henviser til noget, som ikke findes på sagen."),
                false => Forbidden("Du må ikke tilføje dette kort."),
                _ => Conflict(rule)
            };
        }

        var transaction = await currentUserTransaction.CreateOrGetCurrentUserTransactionAsync();
        card.LastChangeTransaction = transaction;
        // The creating transaction is what Approve compares against for the four-eyes rule.
        if (card is CreditorCaseCard creditor)
            creditor.CreatedTransaction = transaction;
        if (card is LossEventCaseCard lossEvent)
            await LoadLossEvent(lossEvent);
        db.Add(card);
        // UserId has a value here because Load refuses a request without a user. This user's
        // temporary uploads move onto the new card.
        if (card.AllowAttachments())
            await attachments.MoveTemporaryOntoCardsAsync(currentUser.UserId!.Value, caseFile, [card]);
        if (card is RepresentativeCaseCard representative)
            await RepresentativeInvitation.SendAsync(HttpContext, caseFile.CaseFileNumber, representative);
        await caseFileService.AddCaseCardCheckItems(card);
        // The role goes along with the added event, and a reimbursement also queues
        // CreditorReimbursedEvent.
        domainEventService.Enqueue(CaseCardTypes.Event(typeof(CaseCardAddedEvent<>), card, (CaseFileRole?)role));
        if (card is ReimburseCaseCard reimburse)
            domainEventService.Enqueue(new CreditorReimbursedEvent(caseFile, reimburse));
        // Letters and accounting run before the save, so whatever they add is stored by the same
        // SaveAndDispatch.
        await Letters.LetterOnSave.Store(HttpContext.RequestServices, caseFile, card, model, added: true);
        await Accounting.CaseCardAccounting.CardChangedAsync(HttpContext.RequestServices, caseFile, card);
        await SaveAndDispatch();
        return new JsonResult(card.CaseCardId);
    }

    /// <summary>Copies the model's values onto the card (never its ids, case file or transactions).</summary>
    [HttpPut("{segment}/{caseCardId:guid}")]
    public async Task<IActionResult> Modify(Guid caseFileId, string segment, Guid caseCardId, [FromBody] JsonElement body)
    {
        var (caseFile, role, refusal) = await Load(caseFileId);
        if (refusal != null)
            return refusal;
        if (CaseCardTypes.BySegment(segment) is not { } type)
            return UnknownType(segment);
        if (Find(caseFile!, type, caseCardId) is not { } card)
            return CardNotFound();
        if (!card.IsAuthorizedToRead(role) || !card.IsAuthorizedToModify(role))
            return Forbidden("Du må ikke ændre dette kort.");
        if (Read(body, type, out var model) is { } invalid)
            return invalid;
        if (CaseCardRules.RefusalToModify(card, caseFile!) is { } rule)
            return Conflict(rule);

        // Child entities created during the copy reach the context through the callback, so they
        // are inserted on save.
        model!.CopyOnto(card, added => db.Add(added));
        SetCompletionDate(card);
        if (card is LossEventCaseCard lossEvent)
            await LoadLossEvent(lossEvent);
        // Only whether the read check throws matters here; its true or false is not used. An
        // InvalidOperationException or NullReferenceException after the copy means the card points
        // at something missing, and the request answers 400.
        if (Check(() => card.IsAuthorizedToRead(role)) == null)
            return BadRequest("Kortet henviser til noget, som ikke findes på sagen.");
        card.LastChangeTransaction = await currentUserTransaction.CreateOrGetCurrentUserTransactionAsync();
        // A changed damage assessment also goes through the case file service, with its case,
        // before the event is queued.
        if (card is DamageAssessmentCaseCard assessment)
            await caseFileService.DamageAssessmentModified(assessment, caseFile!);
        domainEventService.Enqueue(CaseCardTypes.Event(typeof(CaseCardModifiedEvent<>), card));
        await Letters.LetterOnSave.Store(HttpContext.RequestServices, caseFile!, card, model, added: false);
        await Accounting.CaseCardAccounting.CardChangedAsync(HttpContext.RequestServices, caseFile!, card);
        await SaveAndDispatch();
        return NoContent();
    }

    [HttpDelete("{segment}/{caseCardId:guid}")]
    public async Task<IActionResult> Delete(Guid caseFileId, string segment, Guid caseCardId)
    {
        var (caseFile, role, refusal) = await Load(caseFileId);
        if (refusal != null)
            return refusal;
        if (CaseCardTypes.BySegment(segment) is not { } type)
            return UnknownType(segment);
        if (Find(caseFile!, type, caseCardId) is not { } card)
            return CardNotFound();
        if (!card.IsAuthorizedToRead(role) || !card.IsAuthorizedToDelete(role))
            return Forbidden("Du må ikke slette dette kort.");
        // The delete rule is awaited, unlike the add and modify rules.
        if (await CaseCardRules.RefusalToDelete(card, caseFile!) is { } rule)
            return Conflict(rule);

        // OnDelete runs while the card is still on the case; only then is the card detached,
        // stamped with the transaction and removed.
        await card.OnDelete();
        CaseCardTypes.Detach(caseFile!, card);
        card.LastChangeTransaction = await currentUserTransaction.CreateOrGetCurrentUserTransactionAsync();
        db.Remove(card);
        // The card's checklist items are removed too, matched by case file id and card id.
        db.CaseCardCheckItems.RemoveRange(await db.CaseCardCheckItems
            .Where(x => x.CaseFileId == caseFileId && x.CaseCardId == caseCardId).ToListAsync());
        domainEventService.Enqueue(CaseCardTypes.Event(typeof(CaseCardDeletedEvent<>), card));
        // Accounting runs after the detach, so it sees the case without the card.
        await Accounting.CaseCardAccounting.CardChangedAsync(HttpContext.RequestServices, caseFile!, card);
        await SaveAndDispatch();
        return NoContent();
    }

    /// <summary>
    /// Four eyes: another caseworker than the one who created the creditor approves it, and only an active,
    /// not yet approved creditor.
    /// </summary>
    [HttpPut("Creditor/{caseCardId:guid}/approve")]
    public async Task<IActionResult> Approve(Guid caseFileId, Guid caseCardId)
        => await ChangeCreditor(caseFileId, caseCardId, async (creditor, transaction) =>
        {
            // A returned text is a refusal that ChangeCreditor turns into 409; null means the
            // change stands.
            if (creditor.IsDeactivated)
                return "Kreditoren er deaktiveret og kan ikke godkendes.";
            if (creditor.IsApproved())
                return "Kreditoren er allerede godkendt.";
            // The creator comes from the loaded transaction or, failing that, from its id. When
            // neither gives a user, createdBy is null and this check does not refuse.
            var createdBy = creditor.CreatedTransaction?.UserId
                            ?? (creditor.CreatedTransactionId is { } id ? (await db.UserTransactions.FindAsync(id))?.UserId : null);
            if (createdBy == transaction.UserId)
                return "Kreditoren kan ikke godkendes af sagsbehandleren som har oprettet den.";
            creditor.ApprovedTransaction = transaction;
            return null;
        });

    [HttpPut("Creditor/{caseCardId:guid}/deactivate")]
    public async Task<IActionResult> Deactivate(Guid caseFileId, Guid caseCardId)
        => await ChangeCreditor(caseFileId, caseCardId, (creditor, _) =>
        {
            // This lambda is synchronous, so its answers are wrapped in completed tasks to fit
            // ChangeCreditor.
            if (creditor.IsDeactivated)
                return Task.FromResult<string?>("Kreditoren er allerede deaktiveret.");
            creditor.IsDeactivated = true;
            return Task.FromResult<string?>(null);
        });

    /// <summary>
    /// The action result, refusals included, is not passed on; the caller through the interface
    /// gets only completion.
    /// </summary>
    Task ICreditorCaseCardController.ApproveCreditor(Guid caseFileId, Guid caseCardId) => Approve(caseFileId, caseCardId);

    Task ICreditorCaseCardController.DeactivateCreditor(Guid caseFileId, Guid caseCardId) => Deactivate(caseFileId, caseCardId);

    /// <summary>
    /// Per expense category of a damage assessment: the assessed loss, the expenses claimed against it and the part
    /// of those already ordered paid out.
    /// </summary>
    [HttpGet("DamageAssessment/{caseCardId:guid}/CategoryTotals")]
    public async Task<ActionResult<IEnumerable<CategoryStatusInfo>>> CategoryTotals(Guid caseFileId, Guid caseCardId)
    {
        var (caseFile, role, refusal) = await Load(caseFileId);
        if (refusal != null)
            return refusal;
        if (caseFile!.DamageAssessmentCaseCards.SingleOrDefault(x => x.CaseCardId == caseCardId) is not { } assessment)
            return CardNotFound();
        if (!assessment.IsAuthorizedToRead(role))
            return Forbidden("Du har ikke adgang til dette kort.");

        // Only expenses tied to this assessment count, and from the reimbursements only the
        // expense items of those expenses.
        var expenses = caseFile.ExpenseCaseCards.Where(x => x.DamageAssessmentCaseCardId == caseCardId).ToList();
        var expenseIds = expenses.Select(x => x.CaseCardId).ToHashSet();
        // Each item gives one entry that fills one of its three amounts; a missing category
        // becomes an empty string and a missing expense becomes 0. Sum then folds the entries
        // together.
        var totals = assessment.Items.Select(x => new CategoryStatusInfo(x.Category ?? "") { AssessedLoss = x.ItemLoss })
            .Concat(expenses.SelectMany(x => x.Items).Select(x => new CategoryStatusInfo(x.Category ?? "") { ClaimedExpenses = x.Expense ?? 0 }))
            .Concat(caseFile.ReimburseCaseCards.SelectMany(x => x.ExpenseItems).Where(x => expenseIds.Contains(x.ExpenseCaseCardId))
                .Select(x => new CategoryStatusInfo(x.Category ?? "") { ReimbursedExpenses = x.ExpenseAmount }))
            .Sum()
            .ToList();
        return totals;
    }

    /// <summary>The awarded and the paid-out loss and reimbursement, and the deductible rule, per damage type of the case.</summary>
    [HttpGet("Status")]
    public async Task<ActionResult<CaseFileStatusInfo>> Status(Guid caseFileId)
    {
        var (caseFile, _, refusal) = await Load(caseFileId);
        if (refusal != null)
            return refusal;
        // The damage types of damaged objects and of reimbursements, each listed once, in the
        // enum's order.
        var damageTypes = caseFile!.GetDamagedObjectDamageTypes()
            .Concat(caseFile.ReimburseCaseCards.Select(x => x.DamageType)).Distinct().OrderBy(x => x);
        var statuses = new List<CaseFileDamageTypeStatusInfo>();
        // The statuses are awaited one by one because a DbContext allows only one operation at a
        // time.
        foreach (var damageType in damageTypes)
            statuses.Add(await DamageTypeStatusOf(caseFile, damageType));
        return new CaseFileStatusInfo { DamageTypeStatus = statuses };
    }

    /// <summary>Whether payouts may be ordered for the damage type.</summary>
    [HttpGet("{damageType}/DamageTypeStatus")]
    public async Task<ActionResult<CaseFileDamageTypeStatusInfo>> DamageTypeStatus(Guid caseFileId, string damageType)
    {
        // TryParse ignores case and also accepts plain numbers such as 99, so IsDefined turns away
        // numbers that have no named value. This check runs before the case is loaded.
        if (!Enum.TryParse<DamageType>(damageType, true, out var type) || !Enum.IsDefined(type))
            return NotFound("Skadetypen findes ikke.");
        var (caseFile, _, refusal) = await Load(caseFileId);
        if (refusal != null)
            return refusal;
        return await DamageTypeStatusOf(caseFile!, type);
    }

    private async Task<CaseFileDamageTypeStatusInfo> DamageTypeStatusOf(CaseFile caseFile, DamageType damageType)
    {
        var lossEventType = caseFile.LossEventType;
        // When no setting is stored for this pair, an unsaved default is used, with its default
        // deductible rule.
        var setting = await db.LossEventTypeDamageTypes.SingleOrDefaultAsync(x => x.LossEventType == lossEventType && x.DamageType == damageType)
                      ?? new LossEventTypeDamageType { LossEventType = lossEventType, DamageType = damageType };
        return new CaseFileDamageTypeStatusInfo
        {
            DamageType = damageType,
            DeductibleRule = setting.DeductibleRule,
            Awarded = Check(() => caseFile.GetAwardedLossReimbursement(setting)),
            Accumulated = Check(() => caseFile.GetAccumulatedLossReimbursement(damageType)),
            AllDamageAssessmentsForDamageTypeAreApproved = Check(() => caseFile.AllDamageAssessmentsAreApproved(damageType)) ?? false,
            IsSupervisorApproved = caseFile.IsSupervisorApproved,
            LossEventIsUndeclared = caseFile.LossEventIsUndeclared
        };
    }

    private async Task<IActionResult> ChangeCreditor(Guid caseFileId, Guid caseCardId, Func<CreditorCaseCard, UserTransaction, Task<string?>> change)
    {
        var (caseFile, role, refusal) = await Load(caseFileId);
        if (refusal != null)
            return refusal;
        if (caseFile!.CreditorCaseCards.SingleOrDefault(x => x.CaseCardId == caseCardId) is not { } creditor)
            return CardNotFound();
        if (!creditor.IsAuthorizedToRead(role) || !creditor.IsAuthorizedToModify(role))
            return Forbidden("Du må ikke ændre denne kreditor.");
        // The transaction is taken before the change because Approve compares its user with the
        // creditor's creator.
        var transaction = await currentUserTransaction.CreateOrGetCurrentUserTransactionAsync();
        if (await change(creditor, transaction) is { } rule)
        {
            // A refused change removes the transaction made for it from the context.
            db.UserTransactions.Remove(transaction);
            return Conflict(rule);
        }
        creditor.LastChangeTransaction = transaction;
        domainEventService.Enqueue(new CaseCardModifiedEvent<CreditorCaseCard>(creditor));
        await SaveAndDispatch();
        return NoContent();
    }

    /// <summary>The case file with all its cards, and the user's role in it; or why the user gets neither.</summary>
    private async Task<(CaseFile? CaseFile, CaseFileRole Role, ObjectResult? Refusal)> Load(Guid caseFileId)
    {
        var user = await currentUser.GetUserAsync();
        // Authorize alone does not guarantee a stored user, so a missing one answers 401.
        if (user == null)
            return (null, CaseFileRole.None, StatusCode(StatusCodes.Status401Unauthorized, "Du skal være logget ind."));
        var caseFile = await caseFileService.GetCaseFileByIdAsync(caseFileId);
        if (caseFile == null)
            return (null, CaseFileRole.None, NotFound("Sagen findes ikke."));
        var role = CaseFileService.DetermineUserRole(caseFile, user);
        if (role == CaseFileRole.None)
            return (null, role, Forbidden("Du har ikke adgang til sagen."));
        // The names of the users behind the cards' last changes.
        var userIds = caseFile.CaseCards.Select(x => x.LastChangeTransaction?.UserId)
            .Concat(caseFile.CreditorCaseCards.SelectMany(x => new[] { x.CreatedTransaction?.UserId, x.ApprovedTransaction?.UserId }))
            .OfType<Guid>().Distinct().ToList();
        // LoadAsync only brings these users into the context; its result is not read here.
        await db.Set<AbstractUser>().Where(x => userIds.Contains(x.UserId)).LoadAsync();
        return (caseFile, role, null);
    }

    /// <summary>The body as the card type's model, checked against the model's own (Danish) validation.</summary>
    private ObjectResult? Read(JsonElement body, Type cardType, out CaseCardModel? model)
    {
        model = null;
        try
        {
            // A malformed body throws JsonException and a JSON null deserializes to null; both end
            // in the 400 below.
            model = (CaseCardModel?)body.Deserialize(CaseCardTypes.ModelTypeOf(cardType), jsonOptions.Value.JsonSerializerOptions);
        }
        catch (JsonException)
        {
        }
        if (model == null)
            return BadRequest("Forespørgslen kunne ikke læses.");
        var results = new List<ValidationResult>();
        // validateAllProperties runs every validation attribute, not only Required; objects nested
        // in the model are not validated by this call. The messages are deduplicated and joined
        // with spaces.
        if (Validator.TryValidateObject(model, new ValidationContext(model), results, validateAllProperties: true))
            return null;
        return BadRequest(string.Join(" ", results.Select(x => x.ErrorMessage).Distinct()));
    }

    private async Task<bool?> IsAuthorizedToAdd(CaseCard card, CaseFileRole role)
    {
        try
        {
            // The type-level check runs only for a card the role can read. A throw from either
            // check means the card refers to something not on the case, and the method returns
            // null.
            return card.IsAuthorizedToRead(role) && await CaseCardTypes.IsAuthorizedToAdd(card, role);
        }
        catch (Exception e) when (e is InvalidOperationException or NullReferenceException)
        {
            return null;
        }
    }

    private async Task LoadLossEvent(LossEventCaseCard lossEvent)
        => lossEvent.LossEvent = lossEvent.IsDeclared && lossEvent.LossEventId is { } id ? await db.LossEvents.FindAsync(id) : null;

    private async Task SaveAndDispatch()
    {
        // The first save stores the request's own changes before any handler runs, and the second
        // stores what the handlers changed.
        await db.SaveChangesAsync();
        await domainEventService.DispatchAllEvents();
        await db.SaveChangesAsync();
    }

    /// <summary>A case completion has its closing date while its status is Lukket, and none when the case is reopened.</summary>
    private static void SetCompletionDate(CaseCard card)
    {
        if (card is CaseCompletionCaseCard completion)
            completion.CompletionDate = completion.Status == CaseStatusEnum.Closed ? completion.CompletionDate ?? DateTimeOffset.Now : null;
    }

    private static CaseCard? Find(CaseFile caseFile, Type type, Guid caseCardId)
        => CaseCardTypes.CardsOf(caseFile, type).SingleOrDefault(x => x.CaseCardId == caseCardId);

    /// <summary>
    /// Only these two exception types become null; any other exception still fails the request.
    /// </summary>
    private static T? Check<T>(Func<T> value) where T : struct
    {
        try
        {
            return value();
        }
        catch (Exception e) when (e is InvalidOperationException or NullReferenceException)
        {
            return null;
        }
    }

    /// <summary>
    /// The same catch, for calculations that give a LossReimbursement.
    /// </summary>
    private static LossReimbursement? Check(Func<LossReimbursement> value)
    {
        try
        {
            return value();
        }
        catch (Exception e) when (e is InvalidOperationException or NullReferenceException)
        {
            return null;
        }
    }

    private ObjectResult UnknownType(string segment) => NotFound($"Korttypen '{segment}' findes ikke.");

    private ObjectResult CardNotFound() => NotFound("Kortet findes ikke på sagen.");

    /// <summary>
    /// The status code is set directly so this message is sent as the body; Forbid would hand the
    /// response to the authentication handler instead.
    /// </summary>
    private ObjectResult Forbidden(string message) => StatusCode(StatusCodes.Status403Forbidden, message);
}
