/*
 * Exercises the accounting end to end: each test files a fresh case on the shared FenrerixServer
 * fixture, builds its cards through the client's own services with NewCase, ApprovedAssessment and
 * PaidOut, then checks the accounting overview, the case exports, Navision Stat batches, letters
 * and mails. The card helpers post through CaseCardCrudApiClient as the caseworker, a signed-in
 * assessor or the administrator, so each call also passes the server's authorization. One server
 * serves every test in the class, so the static counter keeps assessor names and CVR numbers from
 * colliding between cases.
 */
using System.Net;
using System.Net.Http.Json;
using Fenrerix.Client.Services;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Models.Dtos;
using Fenrerix.Server.Accounting;
using Fenrerix.Server.Data;
using Fenrerix.Server.Letters;
using Fenrerix.Shared;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Fenrerix.Tests;

/// <summary>
/// The accounting through the client's own AccountingService and card services against the real server: the case
/// overview and the case exports after an approved assessment, an expense and a payout; the payout sent to Navision Stat
/// in a batch, which stores its letter and mails its notification with a link on the server's address; the assessment
/// letters headed by the assessment's title.
/// </summary>
public class AccountingTests : IClassFixture<FenrerixServer>
{
    private readonly FenrerixServer _server;
    /// <summary>
    /// Shared by all tests and bumped with Interlocked; the first bump gives 501, so the first
    /// assessor is "Taksator 501" and a later default CVR is formatted as "9" plus seven digits,
    /// e.g. 502 gives "90000502".
    /// </summary>
    private static int _next = 500;

    public AccountingTests(FenrerixServer server) => _server = server;

    [Fact]
    public async Task An_approved_assessment_shows_assessed_loss_deductible_and_reimbursement_per_damage_type()
    {
        var c = await NewCase();
        await ApprovedAssessment(c, ("Gulve", 30000m), ("Vægge", 10000m));

        var overview = await new AccountingService(c.Caseworker).GetAccounting(c.Id);
        var building = overview.DamageTypeAccountingDict[DamageType.Building];
        Assert.False(building.IsEmpty);
        // The items sum to 30000 + 10000 = 40000 assessed loss; the expected deductible of 10000
        // leaves 30000 reimbursement, and with nothing paid out the remaining reimbursement equals
        // it.
        Assert.Equal((40000m, 10000m, 30000m, 30000m), (building.AssessedLoss, building.AssessedDeductible, building.AssessedReimbursement, building.RemainingReimbursement));
        Assert.Equal(40000, overview.OverallAssessedLoss);
        Assert.Equal(30000, Assert.Single(building.DamageAssessmentAccountingList).CategoryAccountingList["Gulve"].AssessedLoss);
        Assert.True(overview.DamageTypeAccountingDict[DamageType.FacilityBuilding].IsEmpty);

        Assert.Equal(30000, (await new AccountingService(c.Citizen).GetInjuredPartyAccounting(c.Id)).OverallAssessedReimbursement);
        // The citizen may read only the injured-party view of the accounting; the full overview
        // answers 403, another citizen gets 403 on the injured-party view too, and an unknown case
        // id gives 404.
        await Refused(HttpStatusCode.Forbidden, () => new AccountingService(c.Citizen).GetAccounting(c.Id));
        var stranger = await _server.SignInCitizen(_server.NextCpr(), "Fremmed Person");
        await Refused(HttpStatusCode.Forbidden, () => new AccountingService(stranger).GetInjuredPartyAccounting(c.Id));
        await Refused(HttpStatusCode.NotFound, () => new AccountingService(c.Caseworker).GetAccounting(Guid.NewGuid()));
    }

    [Fact]
    public async Task The_overview_is_answered_after_an_approval_is_edited()
    {
        var c = await NewCase();
        await ApprovedAssessment(c, ("Gulve", 30000m));
        var approvals = Api<CaseWorkerAssessmentApprovalCaseCardModel>(c.Caseworker, "CaseWorkerAssessmentApproval");
        var approval = Assert.Single(await approvals.GetAllAsync(c.Id));
        approval.Comment = "Godkendt efter gennemsyn";
        await approvals.ModifyAsync(c.Id, approval);

        var building = (await new AccountingService(c.Caseworker).GetAccounting(c.Id)).DamageTypeAccountingDict[DamageType.Building];
        // Only Gulve 30000 is assessed here, so the same 10000 deductible leaves 20000; the
        // overview must still be computed after the approval card is modified.
        Assert.Equal((30000m, 20000m), (building.AssessedLoss, building.AssessedReimbursement));
    }

    [Fact]
    public async Task An_expense_and_a_payout_change_the_overview_and_a_cancelled_payout_changes_it_back()
    {
        var c = await NewCase();
        var payoutId = await PaidOut(c);
        var building = (await new AccountingService(c.Caseworker).GetAccounting(c.Id)).DamageTypeAccountingDict[DamageType.Building];
        // PaidOut books an expense of 12000 against the 40000 assessed, so the remaining loss is
        // 40000 − 12000 = 28000.
        Assert.Equal((40000m, 12000m, 28000m), (building.AssessedLoss, building.AccumulatedLoss, building.RemainingLoss));
        // Of the 12000 expense, 1200 goes to deductible and 10800 is reimbursed, leaving 30000 −
        // 10800 = 19200 of the assessed reimbursement.
        Assert.Equal((10800m, 19200m, 1200m), (building.AccumulatedReimbursement, building.RemainingReimbursement, building.AccumulatedDeductible));
        Assert.Equal(12000, Assert.Single(building.DamageAssessmentAccountingList).CategoryAccountingList["Gulve"].AccumulatedLoss);

        await Api<ReimburseCaseCardModel>(c.Caseworker, "Reimburse").DeleteAsync(c.Id, payoutId);
        var cancelled = (await new AccountingService(c.Caseworker).GetAccounting(c.Id)).DamageTypeAccountingDict[DamageType.Building];
        // Deleting the payout card cancels it: the accumulated reimbursement drops back to 0 and
        // the full 30000 remains.
        Assert.Equal((0m, 30000m), (cancelled.AccumulatedReimbursement, cancelled.RemainingReimbursement));
    }

    [Fact]
    public async Task A_transaction_booked_after_a_cancelled_payout_takes_a_number_of_its_own()
    {
        var c = await NewCase();
        var payoutId = await PaidOut(c);
        await ApprovedAssessment(c, ("Vægge", 5000m));

        await Api<ReimburseCaseCardModel>(c.Caseworker, "Reimburse").DeleteAsync(c.Id, payoutId);
        await ApprovedAssessment(c, ("Gulve", 1000m));

        // The server's DbContext is scoped, so the test opens its own scope to read the case's
        // transaction rows directly.
        using var scope = _server.Services.CreateScope();
        var numbers = scope.ServiceProvider.GetRequiredService<FenrerixDbContext>().AccountingTransactions
            .Where(x => x.CaseFileId == c.Id).Select(x => x.AccountingTransactionNumber).ToList();
        // Counts distinct transaction numbers of the case rather than rows, so rows sharing a
        // number count once; the sequence of payout, approval, cancellation and approval is
        // expected to yield three.
        Assert.Equal(3, numbers.Distinct().Count());
    }

    [Fact]
    public async Task A_closed_case_has_no_remaining_reimbursement()
    {
        var c = await NewCase();
        await PaidOut(c);

        await Api<CaseCompletionCaseCardModel>(c.Caseworker, "CaseCompletion")
            .AddAsync(c.Id, new() { Status = CaseStatusEnum.Closed, CompletionDate = DateTimeOffset.Now, Comment = "Færdigbehandlet." });

        var building = (await new AccountingService(c.Caseworker).GetAccounting(c.Id)).DamageTypeAccountingDict[DamageType.Building];
        // Once a completion card closes the case, the remaining reimbursement is 0 instead of the
        // 30000 − 10800 = 19200 an open case would show.
        Assert.Equal((30000m, 10800m, 0m), (building.AssessedReimbursement, building.AccumulatedReimbursement, building.RemainingReimbursement));
    }

    [Fact]
    public async Task A_payout_is_sent_to_Navision_Stat_in_a_batch_whose_xml_and_list_download()
    {
        var c = await NewCase();
        await PaidOut(c);
        var admin = await _server.SignInAdministrator();
        var accounting = new AccountingService(admin);
        var info = await accounting.GetAccountingBatchesInfo();
        Assert.Contains("Selderix", info.AccountingSystemNames);

        var created = await admin.PostAsync("api/Accounting/Batches/Selderix", null);
        Assert.Equal(HttpStatusCode.OK, created.StatusCode);
        // The created batch is found among the year's Selderix batches by the id the POST answered
        // with, since other cases on the shared server may have batches of their own.
        var batch = Assert.Single(await accounting.GetAccountingBatches("Selderix", DateTime.Today.Year), x => x.BatchId == (created.Content.ReadFromJsonAsync<AccountingBatchInfo>().Result!).BatchId);
        Assert.Equal(AccountingBatchStatus.CreatedInAccountingSystem, batch.Status);
        // A lower bound, not an exact count, because transactions from other tests' cases on the
        // same server can fall into this batch.
        Assert.True(batch.TransactionCount >= 2);

        var xml = await admin.GetStringAsync($"api/Accounting/Batches/{batch.BatchId}/download");
        Assert.Contains("Gen. Journal Line", xml);
        // The payout of 10800 appears in the journal XML as a negative amount with two decimals
        // and a dot.
        Assert.Contains("-10800.00", xml);
        Assert.Contains(batch.Name!, await admin.GetStringAsync($"api/Accounting/Batches/Selderix/{DateTime.Today.Year}/download"));
        await accounting.ReassignAccountingBatch(batch.BatchId);
        await Refused(HttpStatusCode.Forbidden, () => new AccountingService(c.Caseworker).GetAccountingBatchesInfo());
        Assert.NotNull((await Api<ReimburseCaseCardModel>(c.Caseworker, "Reimburse").GetAllAsync(c.Id)).Single().SubmittedForPaymentAt);
    }


    [Fact]
    public async Task The_server_sends_an_approved_payout_in_a_batch_on_its_own()
    {
        var c = await NewCase();
        await PaidOut(c);

        // A reimbursement's letter is not stored when the payout card is saved (LetterOnSave skips
        // ReimburseCaseCardModel), so none exists before the batch runs.
        Assert.DoesNotContain(await new LetterService(c.Citizen).GetLetters(c.Id), x => x.TemplateType == TemplateType.Reimbursement);
        var users = new UserService(c.Citizen);
        var profile = (await users.GetUserProfileAsync())!;
        // An address unique to this case, built from its CPR number, so the fixture's captured
        // mails can be picked out for this citizen alone.
        profile.Email = $"{c.Cpr}@example.dk";
        await users.UpdateUserProfileAsync(profile);
        // The notification mail builds its link on the server's address, so a known address is
        // registered to check the link against.
        _server.Server.Features.Get<IServerAddressesFeature>()!.Addresses.Add("http://127.0.0.1:5104");

        // Runs the hosted batch schedule once directly instead of waiting for its timer; it should
        // batch the approved payout, store the letter and mail the citizen.
        await _server.Services.GetServices<IHostedService>().OfType<AccountingBatchSchedule>().Single().RunAsync();

        Assert.NotNull((await Api<ReimburseCaseCardModel>(c.Caseworker, "Reimburse").GetAllAsync(c.Id)).Single().SubmittedForPaymentAt);
        Assert.Single(await new LetterService(c.Citizen).GetLetters(c.Id), x => x.TemplateType == TemplateType.Reimbursement);
        // The link to the case page is expected on a line of its own after the mail's text.
        Assert.Contains($"\nhttp://127.0.0.1:5104/sager/{c.Number}", Assert.Single(_server.Mails(profile.Email)));
    }

    [Fact]
    public async Task Both_case_exports_carry_the_amounts_of_the_overview()
    {
        var c = await NewCase();
        await PaidOut(c);
        var caseworker = new CaseFileService(c.Caseworker);

        var csv = await caseworker.GetCaseFilesAsCsv([c.Number], [], [], [], [], [], null, [], [], [], [], []);
        var damageTypes = await caseworker.GetCaseFileDamageTypesAsCsv([c.Number], [], [], [], [], [], null, [], [], [], [], []);

        // Danish decimal commas; the case row ends with assessed loss, deductible and
        // reimbursement, then accumulated loss 12000, deductible 1200 and reimbursement 10800.
        Assert.EndsWith(";40000,00;10000,00;30000,00;12000,00;1200,00;10800,00\r\n", csv);
        // Per damage type: loss 40000/12000/28000, deductible 10000/1200/8800 (10000 − 1200),
        // reimbursement 30000/10800/19200, each as assessed, accumulated, remaining.
        Assert.Contains(";40000,00;12000,00;28000,00;10000,00;1200,00;8800,00;30000,00;10800,00;19200,00\r\n", damageTypes);
    }

    [Fact]
    public async Task The_hearing_and_approval_letters_are_headed_by_the_assessment_title()
    {
        var c = await NewCase();
        var assessmentId = await ApprovedAssessment(c, ("Gulve", 1000m));
        using var scope = _server.Services.CreateScope();
        var caseFile = await scope.ServiceProvider.GetRequiredService<Fenrerix.Domain.ICaseFileService>().GetCaseFileByIdAsync(c.Id);
        var title = Assert.Single(caseFile.DamageAssessmentCaseCards).Title;

        Assert.False(string.IsNullOrEmpty(title));
        // Both letter models point at the assessment by id; an empty sender and a name lookup that
        // knows no one are enough, as only the "Titel" value is checked.
        Assert.Equal(title, LetterContent.ValuesOf(caseFile, new InjuredPartyAssessmentHearingCaseCardModel { DamageAssessmentCaseCardId = assessmentId }, "", _ => null)["Titel"]);
        Assert.Equal(title, LetterContent.ValuesOf(caseFile, new CaseWorkerAssessmentApprovalCaseCardModel { DamageAssessmentCaseCardId = assessmentId }, "", _ => null)["Titel"]);
    }

    [Fact]
    public async Task A_local_assessor_fee_priced_from_the_fee_rates_and_approved_is_booked_and_sent_in_a_batch()
    {
        var c = await NewCase();
        var assessmentId = await ApprovedAssessment(c, ("Gulve", 1000m));
        using (var scope = _server.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<FenrerixDbContext>();
            // Drought rates of 800 per hour and 3.5 per kilometre, starting a year back so they
            // apply on the assessment date.
            db.FeeRates.AddRange(
                new FeeRate { FeeRateId = Guid.NewGuid(), LossEventType = LossEventType.Drought, FeeRateType = FeeRateType.Assessment, FeeRateAmount = 800, StartDate = DateTimeOffset.Now.AddYears(-1) },
                new FeeRate { FeeRateId = Guid.NewGuid(), LossEventType = LossEventType.Drought, FeeRateType = FeeRateType.Mileage, FeeRateAmount = 3.5m, StartDate = DateTimeOffset.Now.AddYears(-1) });
            await db.SaveChangesAsync();
        }
        var request = new FeeLocalAssessorCaseCardModel
        {
            LocalAssessorUserId = (await new CaseFileService(c.Caseworker).GetCaseFileByCaseNumber(c.Number))!.LocalAssessorCaseCards.Single().UserId,
            DamageAssessmentCaseCardId = assessmentId, AssessmentDate = DateTimeOffset.Now, HoursSpent = 2, KilometersDriven = 100, Expenses = 50
        };
        request.CaseCardId = await Api<FeeLocalAssessorCaseCardModel>(c.Caseworker, "FeeLocalAssessor").AddAsync(c.Id, request);

        var admin = await _server.SignInAdministrator();
        var price = await new FeeRateService(admin).GetLocalAssessorFeeCalculationDetails(request, LossEventType.Drought);
        // 2 hours × 800 = 1600, plus 100 km × 3.5 = 350, plus 50 expenses gives 2000, which the
        // batch XML then shows as -2000.00.
        Assert.Equal(2000m, price.Total);
        await Api<FeeLocalAssessorApprovalCaseCardModel>(admin, "FeeLocalAssessorApproval").AddAsync(c.Id, new()
        {
            FeeLocalAssessorCaseCardId = request.CaseCardId, IsApproved = true, HoursSpent = 2, FeePerHour = price.FeePerHour,
            KilometersDriven = 100, FeePerKilometer = price.FeePerKilometer, Expenses = 50
        });

        var batch = (await admin.PostAsync("api/Accounting/Batches/Selderix", null)).Content.ReadFromJsonAsync<AccountingBatchInfo>().Result!;
        Assert.Contains("-2000.00", await admin.GetStringAsync($"api/Accounting/Batches/{batch.BatchId}/download"));
    }

    /// <summary>An approved assessment (Gulve 30000, Vægge 10000), an expense of 12000 on floors and its payout of 10800.</summary>
    private async Task<Guid> PaidOut(FenrerixServer.FiledCase c)
    {
        var assessmentId = await ApprovedAssessment(c, ("Gulve", 30000m), ("Vægge", 10000m));
        var expenses = Api<ExpenseCaseCardModel>(c.Caseworker, "Expense");
        var expenseId = await expenses.AddAsync(c.Id, new()
        {
            Title = "Nyt gulv", DamageAssessmentCaseCardId = assessmentId, CreditorCaseCardId = c.InjuredPartyId,
            Items = { new() { Category = "Gulve", Description = "Faktura 1", Expense = 12000, Rank = 1 } }
        });
        // An expense alone does not count as accumulated loss; only the payout that follows moves
        // the overview.
        Assert.Equal(0, (await new AccountingService(c.Caseworker).GetAccounting(c.Id)).OverallAccumulatedLoss);
        var item = Assert.Single((await expenses.GetAsync(c.Id, expenseId)).Items);
        var status = Assert.Single((await new CaseFileService(c.Caseworker).GetStatusAsync(c.Id))!.DamageTypeStatus);
        // The payout reuses the deductible rule the case status reports for its one damage type
        // and returns the payout card's id for cancelling later.
        return await Api<ReimburseCaseCardModel>(c.Caseworker, "Reimburse").AddAsync(c.Id, new()
        {
            RegisteredAt = DateTimeOffset.Now, DamageType = DamageType.Building, CreditorId = c.InjuredPartyId,
            ReimburseAmount = 10800, DeductibleRule = status.DeductibleRule,
            ExpenseItems = [new() { ExpenseCaseCardId = expenseId, ExpenseItemId = item.ExpenseItemId, Category = "Gulve", Description = "Faktura 1", ExpenseAmount = 12000 }]
        });
    }

    private async Task<Guid> ApprovedAssessment(FenrerixServer.FiledCase c, params (string Category, decimal Loss)[] items)
    {
        // Each call signs in a new assessor and adds another local assessor card, so a test that
        // calls it once can expect a single local assessor.
        var assessor = await Professional("Taksator " + Interlocked.Increment(ref _next));
        await Api<LocalAssessorCaseCardModel>(c.Caseworker, "LocalAssessor").AddAsync(c.Id, new() { UserId = assessor.Id, AssociationDate = DateTimeOffset.Now });
        var model = new DamageAssessmentCaseCardModel { DamagedObjectCaseCardId = c.DamagedObjectId, InspectionDate = DateTimeOffset.Now, VatIncluded = true, IsCompleted = true };
        foreach (var (category, loss) in items)
            model.DamageAssessmentItems.Add(new() { Category = category, Description = category, UnitAquisitionCost = loss });
        var assessmentId = await Api<DamageAssessmentCaseCardModel>(assessor.Client, "DamageAssessment").AddAsync(c.Id, model);
        await Api<CaseWorkerAssessmentApprovalCaseCardModel>(c.Caseworker, "CaseWorkerAssessmentApproval")
            .AddAsync(c.Id, new() { IsApproved = true, Comment = "Godkendt", DamageAssessmentCaseCardId = assessmentId });
        return assessmentId;
    }

    private Task<FenrerixServer.FiledCase> NewCase() => _server.FileCase();

    private async Task<(Guid Id, HttpClient Client)> Professional(string name, string? cvr = null)
    {
        // Without a given CVR, one is made from the shared counter; the user's id is then read
        // from the login state the server reports.
        var client = await _server.SignInProfessional(cvr ?? $"9{Interlocked.Increment(ref _next):D7}", name);
        var state = await client.GetFromJsonAsync<LoginState>("Authentication/LoginState");
        return (Guid.Parse(state!.UserIdentifier), client);
    }

    private static CaseCardCrudApiClient<T> Api<T>(HttpClient client, string segment) where T : CaseCardModel, new()
        => new(client, new CaseFileService(client), segment);

    private static async Task Refused(HttpStatusCode status, Func<Task> call)
    {
        // The client services surface refusals as HttpRequestException, whose status code must
        // match the expected one.
        var refused = await Assert.ThrowsAnyAsync<HttpRequestException>(call);
        Assert.Equal(status, refused.StatusCode);
    }
}
