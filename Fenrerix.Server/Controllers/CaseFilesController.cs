/*
 * Serves a case file by its number, tells whether the user can read any case file, and creates
 * case files in two ways: a claim filed through the wizard with all its first cards, or a
 * caseworker's opening with only the lead insurance and the loss event. Both creation paths build
 * a CaseFile with a fresh id and turn each submitted card model into a card through AddCard.
 * AddCard ties the card to the case file, stamps it with the current user transaction and adds its
 * checklist items. Only after that is the whole case file handed to the service to be stored. The
 * role from DetermineUserRole decides access and is passed on to ToModel.
 */
using Fenrerix.Domain;
using Fenrerix.Domain.CaseCards;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Server.Authentication;
using Fenrerix.Server.CaseFiles;
using Fenrerix.Server.Data;
using Fenrerix.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Controllers;

[ApiController]
[Authorize]
[Route("api/CaseFiles")]
public class CaseFilesController(
    ICaseFileService caseFileService,
    ICurrentUserTransaction currentUserTransaction,
    CurrentUser currentUser,
    FenrerixDbContext db) : ControllerBase
{
    [HttpGet("ByCaseNumber/{caseFileNumber}")]
    public async Task<ActionResult<CaseFileModel>> GetByCaseNumber(string caseFileNumber)
    {
        var caseFile = await caseFileService.GetCaseFileByCaseFileNumber(caseFileNumber);
        if (caseFile == null)
            return NotFound("Sagen findes ikke.");
        // The role is worked out from the stored case file and the current user. CaseFileRole.None
        // gives 403; any other role is handed to ToModel.
        var role = CaseFileService.DetermineUserRole(caseFile, await currentUser.GetUserAsync());
        if (role == CaseFileRole.None)
            return StatusCode(StatusCodes.Status403Forbidden, "Du har ikke adgang til sagen.");
        return caseFile.ToModel(role);
    }

    /// <summary>
    /// Any stops at the first readable case file the service yields.
    /// </summary>
    [HttpGet("HasAccessToAnyCaseFile")]
    public async Task<bool> HasAccessToAnyCaseFile()
        => caseFileService.GetCaseFilesReadableByUser(await currentUser.GetUserAsync()).Any();

    /// <summary>
    /// A claim filed through the wizard: the case file with its first case cards, and the receipt mailed to the injured
    /// party. Answers the case file number as text.
    /// </summary>
    [HttpPost("CreateCase")]
    public async Task<IActionResult> CreateCase(CaseFileWizardModel model, [FromServices] Attachments.AttachmentStore attachments,
        [FromServices] CaseFileMails mails)
    {
        // All four single cards and at least one damaged object are required, so an incomplete
        // wizard claim is refused before anything is built.
        if (model.LossEventCaseCard == null || model.LeadInsuranceCaseCard == null || model.InjuredPartyCaseCard == null
            || model.DamageLocationCaseCard == null || model.DamagedObjectCaseCards.Count == 0)
            return BadRequest("Anmeldelsen mangler oplysninger.");
        var user = await currentUser.GetUserAsync();
        var caseFile = new CaseFile { CaseFileId = Guid.NewGuid() };
        caseFile.LossEventCaseCard = await AddCard<LossEventCaseCard>(caseFile, model.LossEventCaseCard);
        caseFile.LeadInsuranceCaseCard = await AddCard<LeadInsuranceCaseCard>(caseFile, model.LeadInsuranceCaseCard);
        // ??= keeps a filing date the client sent and fills in the current time only when it is
        // missing.
        caseFile.LeadInsuranceCaseCard.ClaimsFiledDate ??= DateTimeOffset.Now;
        caseFile.InjuredPartyCaseCard = await AddCard<InjuredPartyCaseCard>(caseFile, model.InjuredPartyCaseCard);
        // When the user has no Cpr, the injured-party card records the user's id as
        // EmployeeUserId.
        if (user.Cpr == null)
            caseFile.InjuredPartyCaseCard.EmployeeUserId = user.UserId;
        caseFile.DamageLocationCaseCard = await AddCard<DamageLocationCaseCard>(caseFile, model.DamageLocationCaseCard);
        // Each damaged-object model becomes its own card, added in the order it was sent.
        foreach (var damagedObject in model.DamagedObjectCaseCards)
            caseFile.DamagedObjectCaseCards.Add(await AddCard<DamagedObjectCaseCard>(caseFile, damagedObject));
        // Attachments are moved only once every card exists, and before the case file is stored.
        await attachments.MoveWizardAttachmentsAsync(user, caseFile);

        // CaseFileNumber is read only after this call, and the receipt mail is sent only after the
        // case file is stored.
        await caseFileService.CreateCaseFileAsync(caseFile);
        // The company name is looked up by the lead insurance card's company id; when no company
        // is found, null is passed as the name.
        await mails.SendReceiptAsync(caseFile, (await db.InsuranceCompanies.FindAsync(caseFile.LeadInsuranceCaseCard.InsuranceCompanyId))?.Name);
        return Content(caseFile.CaseFileNumber, "text/plain");
    }

    /// <summary>
    /// A caseworker opens a case file for a claimant, with the lead insurance and the loss event.
    /// </summary>
    [HttpPost]
    public async Task<ActionResult<CaseFileModel>> Create(CaseFileInitialModel model)
    {
        if (model.LossEventCaseCard == null || model.LeadInsuranceCaseCard == null)
            return BadRequest("Vælg forsikringsselskab og hændelse.");
        var caseFile = new CaseFile { CaseFileId = Guid.NewGuid() };
        caseFile.LossEventCaseCard = await AddCard<LossEventCaseCard>(caseFile, model.LossEventCaseCard);
        caseFile.LeadInsuranceCaseCard = await AddCard<LeadInsuranceCaseCard>(caseFile, model.LeadInsuranceCaseCard);
        caseFile.LeadInsuranceCaseCard.ClaimsFiledDate ??= DateTimeOffset.Now;
        // The loss event is loaded onto its card before the authorization check, so the check sees
        // the case file with that event attached. A refusal returns before CreateCaseFileAsync, so
        // a refused case file is not stored.
        caseFile.LossEventCaseCard.LossEvent = await db.LossEvents.SingleOrDefaultAsync(x => x.LossEventId == caseFile.LossEventCaseCard.LossEventId);
        var user = await currentUser.GetUserAsync();
        if (!caseFile.CaseWorkerIsAuthorizedToCreateCaseFile(user))
            return StatusCode(StatusCodes.Status403Forbidden, "Du er ikke sagsbehandler hos forsikringsselskabet for denne hændelsestype.");

        await caseFileService.CreateCaseFileAsync(caseFile);
        // The new case file is returned with the role the creating user has on it.
        return caseFile.ToModel(CaseFileService.DetermineUserRole(caseFile, user));
    }

    private async Task<T> AddCard<T>(CaseFile caseFile, CaseCardModel model) where T : CaseCard
    {
        // The cast requires the model to yield a card of type T; otherwise it throws
        // InvalidCastException. An empty id is replaced with a fresh one, so every card ends up
        // with an id.
        var card = (T)model.ToCaseCard(caseFile.CaseFileId);
        if (card.CaseCardId == Guid.Empty)
            card.CaseCardId = Guid.NewGuid();
        card.CaseFile = caseFile;
        // CreateOrGetCurrentUserTransactionAsync is awaited once for each card.
        card.LastChangeTransaction = await currentUserTransaction.CreateOrGetCurrentUserTransactionAsync();
        // Checklist items are added only after the card has its case file and its id.
        await caseFileService.AddCaseCardCheckItems(card);
        return card;
    }
}
