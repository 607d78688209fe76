/*
 * Drives the case-card endpoints end to end through the client's typed API services, each test
 * filing a fresh case on the shared server fixture and signing in each person it needs as a
 * separate HTTP client. Private helpers build that setup: NewCase adds the caseworker's user id to
 * the filed case, Professional and Caseworker sign in professionals under unique generated
 * numbers, and ApprovedAssessment appoints an assessor and gets a completed assessment approved.
 * Refusals go through Refused, which expects an HttpRequestException with a given status code and,
 * optionally, a fragment of the server's Danish message. Some tests write rows straight into the
 * database through a scoped FenrerixDbContext to grant roles or seed checklist items.
 */
using System.Net;
using System.Net.Http.Json;
using Fenrerix.Client.Services;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Server.Data;
using Fenrerix.Shared;
using Microsoft.Extensions.DependencyInjection;

namespace Fenrerix.Tests;

/// <summary>
/// The case cards through the client's own services against the real server: a case filed by a citizen, handled by
/// caseworkers of the lead insurance company and a local assessor they appoint.
/// </summary>
public class CaseCardTests : IClassFixture<FenrerixServer>
{
    /// <summary>
    /// One server instance serves every test in this class, so each test files its own case rather
    /// than relying on clean state.
    /// </summary>
    private readonly FenrerixServer _server;
    /// <summary>
    /// Counter behind every generated CPR, CVR and assessor name; it is static and bumped with
    /// Interlocked.Increment, so each call gets a fresh number during the run.
    /// </summary>
    private static int _next;

    public CaseCardTests(FenrerixServer server) => _server = server;

    [Fact]
    public async Task The_caseworker_appoints_an_assessor_who_assesses_and_the_caseworker_approves_and_closes_the_case()
    {
        var c = await NewCase();
        var assessor = await Professional("Lone Taksator");
        var localAssessors = Api<LocalAssessorCaseCardModel>(c.Caseworker, "LocalAssessor");
        // The caseworker appoints the assessor by adding a local-assessor card pointing at the
        // assessor's user id; only then does the assessor's own client add an assessment.
        await localAssessors.AddAsync(c.Id, new() { UserId = assessor.Id, AssociationDate = DateTimeOffset.Now });

        var assessments = Api<DamageAssessmentCaseCardModel>(assessor.Client, "DamageAssessment");
        // Saved with IsCompleted false, as a draft that the assessor changes and completes below.
        var assessmentId = await assessments.AddAsync(c.Id, new()
        {
            DamagedObjectCaseCardId = c.DamagedObjectId, InspectionDate = DateTimeOffset.Now, VatIncluded = true, IsCompleted = false,
            DamageAssessmentItems =
            {
                new() { Category = "Gulve", Description = "Parket", Quantity = 20, Unit = "m2", UnitAquisitionCost = 500, RelativeDepreciation = 10 },
                new() { Category = "Vægge", Description = "Maling", UnitAquisitionCost = 4000 }
            }
        });
        // Reloaded so the edit starts from the server's copy with its item ids; raising one item
        // and appending another checks that one ModifyAsync both updates and adds items.
        var draft = await assessments.GetAsync(c.Id, assessmentId);
        draft.IsCompleted = true;
        draft.DamageAssessmentItems[1].UnitAquisitionCost = 5000;
        draft.DamageAssessmentItems.Add(new() { Category = "Gulve", Description = "Fodpaneler", UnitAquisitionCost = 1000 });
        await assessments.ModifyAsync(c.Id, draft);

        var completed = await assessments.GetAsync(c.Id, assessmentId);
        Assert.True(completed.IsCompleted);
        Assert.Equal(["Parket", "Maling", "Fodpaneler"], completed.DamageAssessmentItems.Select(x => x.Description));
        // Matches Parket at 20 × 500 = 10000 less 10 % depreciation, giving 9000, plus Maling at
        // its raised 5000 and Fodpaneler at 1000, both given no quantity.
        Assert.Equal(15000, completed.TotalLoss);
        // Damage type and the title in the header follow the damaged object the assessment refers
        // to, titled Kælder in the filed case.
        Assert.Equal(DamageType.Building, completed.DamageType);
        Assert.Equal("Skadesopgørelse: Kælder", completed.CaseCardHeader);
        // A completed assessment that is not yet approved is still modifiable by its assessor.
        Assert.True(completed.UserIsAllowedToModify);

        // Approval is a separate card added by the caseworker, and it marks the referenced
        // assessment approved.
        await Api<CaseWorkerAssessmentApprovalCaseCardModel>(c.Caseworker, "CaseWorkerAssessmentApproval")
            .AddAsync(c.Id, new() { IsApproved = true, Comment = "Godkendt", DamageAssessmentCaseCardId = assessmentId });
        Assert.True((await assessments.GetAsync(c.Id, assessmentId)).IsApproved);
        completed.VatIncluded = false;
        // Once approved, the assessor's change is refused with 409 and a message naming the
        // caseworker's approval.
        await Refused(HttpStatusCode.Conflict, () => assessments.ModifyAsync(c.Id, completed), "godkendt af sagsbehandler");

        var completions = Api<CaseCompletionCaseCardModel>(c.Caseworker, "CaseCompletion");
        // The request sets no completion date; the assertion below expects today's date on the
        // stored card, and the case file then reports the case closed.
        await completions.AddAsync(c.Id, new() { Status = CaseStatusEnum.Closed, Comment = "Afsluttet" });
        Assert.Equal(DateTimeOffset.Now.Date, Assert.Single(await completions.GetAllAsync(c.Id)).CompletionDate?.Date);
        var caseFiles = new CaseFileService(c.Caseworker);
        Assert.True((await caseFiles.GetCaseFileByCaseNumber(c.Number))!.CaseClosed);
        // After closing, a new damaged object is refused with 409, while an internal note is still
        // accepted, so not every card kind is blocked.
        await Refused(HttpStatusCode.Conflict, () => Api<DamagedObjectCaseCardModel>(c.Caseworker, "DamagedObject")
            .AddAsync(c.Id, new() { Title = "Garage", DamageType = DamageType.Building }), "afsluttet");
        await Api<InternalNotesCaseCardModel>(c.Caseworker, "InternalNotes").AddAsync(c.Id, new() { Comment = "Efter afslutning" });
    }

    [Fact]
    public async Task The_injured_party_reads_the_cards_but_may_not_change_them_and_a_stranger_reads_nothing()
    {
        var c = await NewCase();
        var damagedObjects = Api<DamagedObjectCaseCardModel>(c.Citizen, "DamagedObject");
        // The note is added first so the citizen's empty list below comes from filtering rather
        // than from there being no notes.
        await Api<InternalNotesCaseCardModel>(c.Caseworker, "InternalNotes").AddAsync(c.Id, new() { Comment = "Kun for sagsbehandlere" });

        var damagedObject = Assert.Single(await damagedObjects.GetAllAsync(c.Id));
        Assert.Equal("Kælder", damagedObject.Title);
        // The permission flags on the model tell the citizen's client it may neither modify nor
        // delete; the two requests below check that the server refuses the same actions.
        Assert.False(damagedObject.UserIsAllowedToModify);
        Assert.False(damagedObject.UserIsAllowedToDelete);
        damagedObject.Title = "Stue";
        await Refused(HttpStatusCode.Forbidden, () => damagedObjects.ModifyAsync(c.Id, damagedObject));
        await Refused(HttpStatusCode.Forbidden, () => damagedObjects.DeleteAsync(c.Id, damagedObject.CaseCardId));
        // The note exists but is filtered out for the citizen, giving an empty list instead of a
        // 403.
        Assert.Empty(await Api<InternalNotesCaseCardModel>(c.Citizen, "InternalNotes").GetAllAsync(c.Id));

        // A citizen with no part in the case, signed in with a fresh CPR from NextCpr.
        var stranger = await _server.SignInCitizen(NextCpr(), "Fremmed Person");
        // Unlike the filtered notes, a stranger is refused the whole card list with 403.
        var refused = await Assert.ThrowsAsync<HttpRequestException>(() => Api<DamagedObjectCaseCardModel>(stranger, "DamagedObject").GetAllAsync(c.Id));
        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
        // Raw GETs outside the typed client: an unknown card segment and an unknown case id both
        // give 404.
        Assert.Equal(HttpStatusCode.NotFound, (await c.Caseworker.GetAsync($"api/CaseFiles/{c.Id}/Bogus")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await c.Caseworker.GetAsync($"api/CaseFiles/{Guid.NewGuid()}/DamagedObject")).StatusCode);
    }

    [Fact]
    public async Task The_caseworker_changes_cards_of_the_claim_within_the_domains_rules()
    {
        var c = await NewCase();
        var damagedObjects = Api<DamagedObjectCaseCardModel>(c.Caseworker, "DamagedObject");
        var damagedObject = await damagedObjects.GetAsync(c.Id, c.DamagedObjectId);
        Assert.True(damagedObject.UserIsAllowedToModify);
        damagedObject.Title = "Kælder og stue";
        damagedObject.CaseCardId = c.DamagedObjectId;
        // Sent back with the case's known damaged object id; the reload checks the new title was
        // stored.
        await damagedObjects.ModifyAsync(c.Id, damagedObject);
        Assert.Equal("Kælder og stue", (await damagedObjects.GetAsync(c.Id, c.DamagedObjectId)).Title);

        // A second damaged object of another damage type is added and then deleted, showing the
        // caseworker may remove what it created.
        var garageId = await damagedObjects.AddAsync(c.Id, new() { Title = "Garage", DamageType = DamageType.FacilityBuilding, ExpectedDamageAssessment = 50000 });
        Assert.Equal(2, (await damagedObjects.GetAllAsync(c.Id)).Count());
        await damagedObjects.DeleteAsync(c.Id, garageId);
        Assert.Single(await damagedObjects.GetAllAsync(c.Id));

        // A missing title is a validation failure, 400 with the message fragment checked.
        await Refused(HttpStatusCode.BadRequest, () => damagedObjects.AddAsync(c.Id, new() { DamageType = DamageType.Building }), "Titel skal angives");
        // The filed case already holds a damage location, so a second one is refused as a
        // conflict.
        await Refused(HttpStatusCode.Conflict, () => Api<DamageLocationCaseCardModel>(c.Caseworker, "DamageLocation").AddAsync(c.Id, new()
        {
            Address = "Vejen 2", PostalCode = "2630", City = "Taastrup", Country = "Danmark", MunicipalityCode = "0169", MunicipalityName = "Høje-Taastrup"
        }), "allerede");

        var lossEvents = Api<LossEventCaseCardModel>(c.Caseworker, "LossEvent");
        var lossEvent = Assert.Single(await lossEvents.GetAllAsync(c.Id));
        Assert.True(lossEvent.IsDeclared);
        // Undeclaring the event while changing its type, date and description checks that the link
        // to a declared event is dropped (LossEventId null) while the caseworker's own fields are
        // kept.
        lossEvent.IsDeclared = false;
        lossEvent.LossEventType = LossEventType.Drought;
        lossEvent.LossEventDate = DateTime.Today.AddDays(-3);
        lossEvent.LossEventDescription = "Højvande i havnen";
        await lossEvents.ModifyAsync(c.Id, lossEvent);
        var undeclared = await lossEvents.GetAsync(c.Id, lossEvent.CaseCardId);
        Assert.False(undeclared.IsDeclared);
        Assert.Null(undeclared.LossEventId);
        Assert.Equal("Højvande i havnen", undeclared.LossEventDescription);
        Assert.Equal(DateTime.Today.AddDays(-3), undeclared.LossEventDate);
        // With no declared event the header is built from the description.
        Assert.Equal("Hændelse: Højvande i havnen", undeclared.CaseCardHeader);
        // The loss event card cannot be deleted, not even by the caseworker who may change it.
        await Refused(HttpStatusCode.Forbidden, () => lossEvents.DeleteAsync(c.Id, lossEvent.CaseCardId));
    }

    [Fact]
    public async Task A_creditor_is_not_approved_by_the_caseworker_who_made_it_and_is_locked_once_approved()
    {
        var c = await NewCase();
        // A second caseworker of the same company, needed because the creator's own approval is
        // refused below.
        var colleague = await Caseworker(c, "Bent Kollega");
        var creditors = Api<CreditorCaseCardModel>(c.Caseworker, "Creditor");
        var creditorId = await creditors.AddAsync(c.Id, new()
        {
            Name = "Tømrer Hansen ApS", Cvr = "12345678", Address = "Værkstedsvej 1", PostalCode = "2630", City = "Taastrup", Country = "Danmark"
        });

        var created = await creditors.GetAsync(c.Id, creditorId);
        Assert.False(created.IsApproved);
        // The creating transaction names the signed-in caseworker, who is then refused as approver
        // with a message about the creation.
        Assert.Equal(c.CaseworkerId, created.CreatedTransaction!.UserId);
        Assert.Equal("Ida Sagsbehandler", created.CreatedTransaction.UserName);
        await Refused(HttpStatusCode.Conflict, () => new CreditorCaseCardService(c.Caseworker, new CaseFileService(c.Caseworker))
            .ApproveCreditor(c.Id, creditorId), "oprettet den");

        // The colleague's approval goes through and locks the card.
        await new CreditorCaseCardService(colleague, new CaseFileService(colleague)).ApproveCreditor(c.Id, creditorId);
        var approved = await creditors.GetAsync(c.Id, creditorId);
        Assert.True(approved.IsApproved);
        Assert.Equal("Virksomhedskreditor: Tømrer Hansen ApS", approved.CaseCardHeader);
        approved.Comment = "Ny kommentar";
        // Once approved, any change to the creditor is refused with 409.
        await Refused(HttpStatusCode.Conflict, () => creditors.ModifyAsync(c.Id, approved), "godkendt");
        // The approval also shows in the case file's creditor list.
        Assert.Contains((await new CaseFileService(c.Caseworker).GetCaseFileByCaseNumber(c.Number))!.CreditorList!,
            x => x.CreditorCaseCardId == creditorId && x.IsApproved);

        var citizenCreditors = new CreditorCaseCardService(c.Citizen, new CaseFileService(c.Citizen));
        // The citizen may not deactivate (403), the creating caseworker may, and a second
        // deactivation by the colleague is a 409 because it is already done.
        await Refused(HttpStatusCode.Forbidden, () => citizenCreditors.DeactivateCreditor(c.Id, creditorId));
        await new CreditorCaseCardService(c.Caseworker, new CaseFileService(c.Caseworker)).DeactivateCreditor(c.Id, creditorId);
        Assert.True((await creditors.GetAsync(c.Id, creditorId)).IsDeactivated);
        await Refused(HttpStatusCode.Conflict, () => new CreditorCaseCardService(colleague, new CaseFileService(colleague))
            .DeactivateCreditor(c.Id, creditorId), "allerede");
    }

    [Fact]
    public async Task An_expense_on_an_approved_assessment_is_paid_out_and_the_totals_and_status_follow()
    {
        var c = await NewCase();
        // Two categories of 30000 and 10000, completed and approved by the caseworker.
        var assessmentId = await ApprovedAssessment(c, ("Gulve", 30000m), ("Vægge", 10000m));
        var status = await new CaseFileService(c.Caseworker).GetStatusAsync(c.Id);
        var building = Assert.Single(status!.DamageTypeStatus);
        Assert.Equal(DamageType.Building, building.DamageType);
        // The awarded loss is the sum 40000; the reimbursable 30000 equals that sum less the 10000
        // minimum deductible asserted below.
        Assert.Equal(40000, building.Awarded!.LossAmount);
        Assert.Equal(30000, building.Awarded.ReimburseAmount);
        Assert.Equal(0, building.Accumulated!.LossAmount);
        Assert.Equal(10000, building.DeductibleRule.MinDeductible);
        Assert.True(building.AllDamageAssessmentsForDamageTypeAreApproved);
        // Nothing is paid yet, no supervisor has approved, and the filed loss event is declared.
        Assert.False(building.IsSupervisorApproved);
        Assert.False(building.LossEventIsUndeclared);

        var expenses = Api<ExpenseCaseCardModel>(c.Caseworker, "Expense");
        // An expense against the approved assessment, paid to the injured party's creditor card;
        // the server gives it the assessment's damage type.
        var expenseId = await expenses.AddAsync(c.Id, new()
        {
            Title = "Nyt gulv", DamageAssessmentCaseCardId = assessmentId, CreditorCaseCardId = c.InjuredPartyId,
            Items = { new() { Category = "Gulve", Description = "Faktura 1", Expense = 12000, Rank = 1 } }
        });
        var expense = await expenses.GetAsync(c.Id, expenseId);
        Assert.Equal(DamageType.Building, expense.DamageType);
        // Per-category totals set the assessed loss beside claimed and reimbursed expenses; Vægge
        // has no expense yet, so its claimed sum is 0.
        var totals = (await new CaseFileService(c.Caseworker).GetExpenseCategoryTotalsAsync(c.Id, assessmentId))!.ToList();
        Assert.Equal(30000, totals.Single(x => x.Category == "Gulve").AssessedLoss);
        Assert.Equal(12000, totals.Single(x => x.Category == "Gulve").ClaimedExpenses);
        Assert.Equal(0, totals.Single(x => x.Category == "Vægge").ClaimedExpenses);

        var item = Assert.Single(expense.Items);
        // The reimbursement pays the single expense item; 10800 is the amount chosen in the
        // request, and the deductible rule is copied from the status read above.
        await Api<ReimburseCaseCardModel>(c.Caseworker, "Reimburse").AddAsync(c.Id, new()
        {
            RegisteredAt = DateTimeOffset.Now, DamageType = DamageType.Building, CreditorId = c.InjuredPartyId,
            ReimburseAmount = 10800, DeductibleRule = building.DeductibleRule,
            ExpenseItems = [new() { ExpenseCaseCardId = expenseId, ExpenseItemId = item.ExpenseItemId, Category = "Gulve", Description = "Faktura 1", ExpenseAmount = 12000 }]
        });

        Assert.Equal(12000, (await new CaseFileService(c.Caseworker).GetExpenseCategoryTotalsAsync(c.Id, assessmentId))!
            .Single(x => x.Category == "Gulve").ReimbursedExpenses);
        var paid = Assert.Single((await new CaseFileService(c.Caseworker).GetStatusAsync(c.Id))!.DamageTypeStatus);
        // Accumulated now holds the expense 12000 as loss and 10800 as reimbursed.
        Assert.Equal(new LossReimbursement(12000, 10800), paid.Accumulated);
        var reimbursed = await expenses.GetAsync(c.Id, expenseId);
        // The paid item points at its reimbursement card and the expense is no longer deletable; a
        // delete is refused with 409 naming the payout.
        Assert.NotNull(Assert.Single(reimbursed.Items).ReimburseCaseCardId);
        Assert.False(reimbursed.IsDeletable);
        await Refused(HttpStatusCode.Conflict, () => expenses.DeleteAsync(c.Id, expenseId), "udbetaling");

        // The citizen may read the damage-type status of their own case.
        var damageTypeStatus = await new CaseFileService(c.Citizen).GetDamageTypeStatusAsync(c.Id, DamageType.Building);
        Assert.True(damageTypeStatus!.AllDamageAssessmentsForDamageTypeAreApproved);
    }

    [Fact]
    public async Task A_cards_checklist_is_ticked_off_by_those_who_may_change_the_card()
    {
        var c = await NewCase();
        // The fixture's database is shared, so the two representative checklist items are seeded
        // only when none exist for that card type, which keeps the list at two on later runs.
        using (var scope = _server.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<FenrerixDbContext>();
            if (!db.ChecklistItems.Any(x => x.CaseCardType == CaseCardType.Representative))
            {
                db.ChecklistItems.Add(new ChecklistItem { ItemId = Guid.NewGuid(), CaseCardType = CaseCardType.Representative, Text = "Fuldmagt modtaget", SortPriority = 1 });
                db.ChecklistItems.Add(new ChecklistItem { ItemId = Guid.NewGuid(), CaseCardType = CaseCardType.Representative, Text = "Identitet kontrolleret", SortPriority = 2 });
                await db.SaveChangesAsync();
            }
        }
        var representativeId = await Api<RepresentativeCaseCardModel>(c.Caseworker, "Representative")
            .AddAsync(c.Id, new() { Email = "advokat@example.dk" });

        var checklist = new CaseCardCheckItemService(c.Caseworker);
        // Checklist items are fetched per card, after the representative card exists.
        var items = await checklist.GetByCaseCardId(c.Id, representativeId);
        // Items come back in SortPriority order, all still unchecked.
        Assert.Equal(["Fuldmagt modtaget", "Identitet kontrolleret"], items.Select(x => x.Text));
        Assert.All(items, x => Assert.Equal(CheckItemEnum.Unchecked, x.State));
        items[0].State = CheckItemEnum.Checked;
        items[1].State = CheckItemEnum.NotApplicable;
        // Each item is sent on its own; the reload below checks that both states were saved.
        await checklist.UpdateCaseCardCheckItemModel(items[0]);
        await checklist.UpdateCaseCardCheckItemModel(items[1]);

        Assert.Equal([CheckItemEnum.Checked, CheckItemEnum.NotApplicable], (await checklist.GetByCaseCardId(c.Id, representativeId)).Select(x => x.State));
        // The citizen may neither read nor change this card's checklist.
        var refused = await Assert.ThrowsAsync<HttpRequestException>(() => new CaseCardCheckItemService(c.Citizen).GetByCaseCardId(c.Id, representativeId));
        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
        items[0].State = CheckItemEnum.Unchecked;
        await Refused(HttpStatusCode.Forbidden, () => new CaseCardCheckItemService(c.Citizen).UpdateCaseCardCheckItemModel(items[0]));
    }

    [Fact]
    public async Task An_assessment_others_build_on_is_not_deleted_nor_its_damaged_object()
    {
        var c = await NewCase();
        // ApprovedAssessment stores the appointed assessor's client in c.Assessor.
        var assessmentId = await ApprovedAssessment(c, ("Gulve", 1000m));
        var assessor = c.Assessor!;

        // The assessor's delete is refused while a caseworker approval refers to the assessment,
        // and the damaged object's delete is refused while an assessment refers to it.
        await Refused(HttpStatusCode.Conflict, () => Api<DamageAssessmentCaseCardModel>(assessor, "DamageAssessment").DeleteAsync(c.Id, assessmentId),
            "sagsbehandlers godkendelse");
        await Refused(HttpStatusCode.Conflict, () => Api<DamagedObjectCaseCardModel>(c.Caseworker, "DamagedObject").DeleteAsync(c.Id, c.DamagedObjectId),
            "skadesopgørelse");
        // The caseworker has no right to delete an assessment at all, hence 403 rather than the
        // 409 above.
        await Refused(HttpStatusCode.Forbidden, () => Api<DamageAssessmentCaseCardModel>(c.Caseworker, "DamageAssessment").DeleteAsync(c.Id, assessmentId));

        var approvals = Api<CaseWorkerAssessmentApprovalCaseCardModel>(c.Caseworker, "CaseWorkerAssessmentApproval");
        // Removing the approval card first lets the assessor's delete go through.
        await approvals.DeleteAsync(c.Id, Assert.Single(await approvals.GetAllAsync(c.Id)).CaseCardId);
        await Api<DamageAssessmentCaseCardModel>(assessor, "DamageAssessment").DeleteAsync(c.Id, assessmentId);
        Assert.Empty(await Api<DamageAssessmentCaseCardModel>(c.Caseworker, "DamageAssessment").GetAllAsync(c.Id));
    }

    /// <summary>
    /// Handles for one filed case: its ids, case number, and signed-in clients for the citizen and
    /// the caseworker.
    /// </summary>
    private record Case(Guid Id, string Number, HttpClient Citizen, HttpClient Caseworker, Guid CaseworkerId, Guid CompanyId,
        Guid DamagedObjectId, Guid InjuredPartyId)
    {
        /// <summary>
        /// Null until ApprovedAssessment appoints an assessor and stores that assessor's client
        /// here.
        /// </summary>
        public HttpClient? Assessor { get; set; }
    }

    private record Person(Guid Id, HttpClient Client);

    /// <summary>An assessment of the case's damaged object by a newly appointed assessor, completed and approved by the caseworker.</summary>
    private async Task<Guid> ApprovedAssessment(Case c, params (string Category, decimal Loss)[] items)
    {
        // Each call appoints a new assessor, named with the shared counter so names differ.
        var assessor = await Professional("Taksator " + Interlocked.Increment(ref _next));
        await Api<LocalAssessorCaseCardModel>(c.Caseworker, "LocalAssessor").AddAsync(c.Id, new() { UserId = assessor.Id, AssociationDate = DateTimeOffset.Now });
        c.Assessor = assessor.Client;
        var model = new DamageAssessmentCaseCardModel
        {
            DamagedObjectCaseCardId = c.DamagedObjectId, InspectionDate = DateTimeOffset.Now, VatIncluded = true, IsCompleted = true
        };
        // Each item uses its category as description and its loss as unit cost with no quantity;
        // the status test reads 30000 and 10000 back as the awarded loss.
        foreach (var (category, loss) in items)
            model.DamageAssessmentItems.Add(new() { Category = category, Description = category, UnitAquisitionCost = loss });
        var assessmentId = await Api<DamageAssessmentCaseCardModel>(assessor.Client, "DamageAssessment").AddAsync(c.Id, model);
        await Api<CaseWorkerAssessmentApprovalCaseCardModel>(c.Caseworker, "CaseWorkerAssessmentApproval")
            .AddAsync(c.Id, new() { IsApproved = true, Comment = "Godkendt", DamageAssessmentCaseCardId = assessmentId });
        return assessmentId;
    }

    /// <summary>The shared filed case (<see cref="FenrerixServer.FileCase"/>), with its caseworker's user id.</summary>
    private async Task<Case> NewCase()
    {
        var c = await _server.FileCase();
        // The caseworker's user id is read from the login state endpoint and parsed as a Guid, so
        // tests can compare it with the user on card transactions.
        var caseworkerId = Guid.Parse((await c.Caseworker.GetFromJsonAsync<LoginState>("Authentication/LoginState"))!.UserIdentifier);
        return new Case(c.Id, c.Number, c.Citizen, c.Caseworker, caseworkerId, c.CompanyId, c.DamagedObjectId, c.InjuredPartyId);
    }

    /// <summary>A professional of the case's insurance company with the caseworker role for drought; signed in after the grant.</summary>
    private async Task<HttpClient> Caseworker(Case c, string name)
    {
        // Five followed by the counter padded to seven digits, e.g. counter 12 gives 50000012; the
        // same CVR and name are used again for the sign-in after the grant.
        var cvr = $"5{Interlocked.Increment(ref _next):D7}";
        var person = await Professional(name, cvr);
        using (var scope = _server.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<FenrerixDbContext>();
            // The role is written straight into the database for the case's company, as caseworker
            // for the drought loss-event type.
            db.UserCompanyRoles.Add(new UserCompanyRole { UserId = person.Id, CompanyId = c.CompanyId, RoleName = Role.CaseWorker(LossEventType.Drought).RoleName });
            await db.SaveChangesAsync();
        }
        // A fresh sign-in made after the role is saved; the client from Professional is not the
        // one returned.
        return await _server.SignInProfessional(cvr, name);
    }

    private async Task<Person> Professional(string name, string? cvr = null)
    {
        // Without a given CVR, one is made as 6 plus seven counter digits, keeping it apart from
        // the ones Caseworker makes with 5.
        var client = await _server.SignInProfessional(cvr ?? $"6{Interlocked.Increment(ref _next):D7}", name);
        var state = await client.GetFromJsonAsync<LoginState>("Authentication/LoginState");
        return new Person(Guid.Parse(state!.UserIdentifier), client);
    }

    /// <summary>
    /// Two followed by eight counter digits, e.g. counter 7 gives 0200000007.
    /// </summary>
    private static string NextCpr() => $"02{Interlocked.Increment(ref _next):D8}";

    /// <summary>
    /// Builds a typed CRUD client for one card kind on the given user's client; the segment names
    /// the card kind, as DamagedObject does in the raw route probed above.
    /// </summary>
    private static CaseCardCrudApiClient<T> Api<T>(HttpClient client, string segment) where T : CaseCardModel, new()
        => new(client, new CaseFileService(client), segment);

    private static async Task Refused(HttpStatusCode status, Func<Task> call, string? message = null)
    {
        // ThrowsAnyAsync also accepts types derived from HttpRequestException; the status code is
        // then compared, and the message fragment only when one is given.
        var refused = await Assert.ThrowsAnyAsync<HttpRequestException>(call);
        Assert.Equal(status, refused.StatusCode);
        if (message != null)
            Assert.Contains(message, refused.Message);
    }
}
