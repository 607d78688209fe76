/*
 * Exercises the administration of fee rates, damage-type settings, expense categories, checklist
 * items and instruction texts, each through its client service against a real server with the
 * shared class fixture. Each test signs in with the role it needs; supervisors are made by signing
 * in once, adding roles straight in the database and signing in again. The fixed start instants
 * January and July are midnight local time, with winter and summer offsets. One test calls
 * FeeRateRules directly to pin down how the rate in force and duplicates are worked out from those
 * instants. Each rate test uses its own loss event type and CVR, so rates left by other tests do
 * not interfere.
 */
using System.Net;
using System.Net.Http.Json;
using Fenrerix.Client.Services;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Server.Controllers;
using Fenrerix.Server.Data;
using Fenrerix.Shared;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Fenrerix.Tests;

/// <summary>
/// Administration of rates and master data through the client's own services: fee rates (secretariat), damage-type
/// settings, expense categories, checklist templates and instruction texts (system administrator).
/// </summary>
public class AdministrationRatesTests : IClassFixture<FenrerixServer>
{
    /// <summary>
    /// Midnight on 1 January at UTC+1, which is 31 December 23:00 UTC.
    /// </summary>
    private static readonly DateTimeOffset January = new(2024, 1, 1, 0, 0, 0, TimeSpan.FromHours(1));
    private static readonly DateTimeOffset July = new(2024, 7, 1, 0, 0, 0, TimeSpan.FromHours(2));

    private readonly FenrerixServer _server;

    public AdministrationRatesTests(FenrerixServer server) => _server = server;

    [Fact]
    public async Task A_supervisor_adds_fee_rates_finds_the_one_in_force_by_date_and_a_duplicate_is_refused()
    {
        var rates = new FeeRateService(await SignInSupervisor("11111111", "Tilsyn Stormflod", LossEventType.StormSurge));
        await rates.AddAsync(Rate(LossEventType.StormSurge, FeeRateType.Inspection, January, 500m));
        await rates.AddAsync(Rate(LossEventType.StormSurge, FeeRateType.Inspection, July, 550m));

        // Rate in force: 30 June still falls under the 500 from January; from 1 July the 550
        // applies; 31 December 2023 lies before any start, so there is no rate and FeeRateExists
        // is false.
        Assert.Equal(500m, await rates.GetFeeRate(LossEventType.StormSurge, FeeRateType.Inspection, new DateTime(2024, 6, 30)));
        Assert.Equal(550m, await rates.GetFeeRate(LossEventType.StormSurge, FeeRateType.Inspection, new DateTime(2024, 7, 1)));
        Assert.Null(await rates.GetFeeRate(LossEventType.StormSurge, FeeRateType.Inspection, new DateTime(2023, 12, 31)));
        Assert.False(await rates.FeeRateExists(LossEventType.StormSurge, FeeRateType.Inspection, new DateTime(2023, 12, 31)));
        Assert.True(await rates.FeeRateExists(LossEventType.StormSurge, FeeRateType.Inspection, new DateTime(2030, 1, 1)));

        // A duplicate needs the same type and the same start day: Inspection on 1 July matches,
        // while Mileage on that day does not, and adding 600 on 1 July is refused with 409.
        Assert.True(await rates.FeeRateIsDuplicate(LossEventType.StormSurge, FeeRateType.Inspection, new DateTime(2024, 7, 1)));
        Assert.False(await rates.FeeRateIsDuplicate(LossEventType.StormSurge, FeeRateType.Mileage, new DateTime(2024, 7, 1)));
        var duplicate = await Assert.ThrowsAsync<SytenexClientException>(
            () => rates.AddAsync(Rate(LossEventType.StormSurge, FeeRateType.Inspection, July, 600m)));
        Assert.Equal(HttpStatusCode.Conflict, duplicate.StatusCode);
        Assert.Equal("Der findes allerede en sats for denne dato.", duplicate.Message);

        // Picks the July rate by type and amount, since GetAsync also returns rates that other
        // tests add.
        var july = (await rates.GetAsync()).Single(x => x.FeeRateType == FeeRateType.Inspection && x.FeeRateAmount == 550m);
        july.FeeRateAmount = 575m;
        await rates.ModifyAsync(july);
        Assert.Equal(575m, await rates.GetFeeRate(LossEventType.StormSurge, FeeRateType.Inspection, new DateTime(2024, 8, 1)));
        // Once the July rate is deleted, 1 August falls back to the January rate of 500.
        await rates.DeleteAsync(july.FeeRateId);
        Assert.Equal(500m, await rates.GetFeeRate(LossEventType.StormSurge, FeeRateType.Inspection, new DateTime(2024, 8, 1)));
    }

    [Fact]
    public async Task A_supervisor_keeps_only_the_rates_of_their_own_loss_event_types()
    {
        var rates = new FeeRateService(await SignInSupervisor("22222222", "Tilsyn Oversvømmelse", LossEventType.Flood));

        var refused = await Assert.ThrowsAsync<SytenexClientException>(
            () => rates.AddAsync(Rate(LossEventType.Drought, FeeRateType.Assessment, January, 900m)));

        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
        Assert.Contains("tørke", refused.Message);
        // The refused Drought rate is not stored, so no rate is found for February.
        Assert.False(await rates.FeeRateExists(LossEventType.Drought, FeeRateType.Assessment, new DateTime(2024, 2, 1)));
    }

    [Fact]
    public async Task The_local_assessor_fee_is_calculated_with_the_rates_in_force_on_the_assessment_date()
    {
        var supervisor = new FeeRateService(await SignInSupervisor("33333333", "Tilsyn Terror", LossEventType.Terror));
        await supervisor.AddAsync(Rate(LossEventType.Terror, FeeRateType.Assessment, January, 800m));
        await supervisor.AddAsync(Rate(LossEventType.Terror, FeeRateType.Mileage, January, 3.5m));
        await supervisor.AddAsync(Rate(LossEventType.Terror, FeeRateType.Assessment, July, 850m));

        // This caseworker holds no extra role, yet may ask for a fee calculation.
        var caseworker = new FeeRateService(await _server.SignInProfessional("44444444", "Sagsbehandler"));
        var details = await caseworker.GetLocalAssessorFeeCalculationDetails(new FeeLocalAssessorCaseCardModel
        {
            AssessmentDate = new DateTimeOffset(2024, 3, 1, 10, 0, 0, TimeSpan.FromHours(1)),
            HoursSpent = 2,
            KilometersDriven = 100,
            Expenses = 50
        }, LossEventType.Terror);

        // The assessment is on 1 March 2024, so the January rates apply, not the July 850; the
        // total is 2 hours × 800 + 100 km × 3.5 + 50 expenses = 1600 + 350 + 50 = 2000.
        Assert.Equal(800m, details.FeePerHour);
        Assert.Equal(3.5m, details.FeePerKilometer);
        Assert.Equal(2 * 800m + 100 * 3.5m + 50, details.Total);
    }

    [Fact]
    public void The_rate_in_force_is_the_latest_started_on_or_before_the_day_counted_in_the_start_dates_own_calendar()
    {
        FeeRate[] rates =
        [
            new() { FeeRateAmount = 1, StartDate = January },
            new() { FeeRateAmount = 2, StartDate = July }, // 30 June 22:00 UTC, but entered as 1 July
            new() { FeeRateAmount = 3, StartDate = new DateTimeOffset(2025, 1, 1, 0, 0, 0, TimeSpan.Zero) }
        ];

        // The July start is 30 June 22:00 UTC, but 30 June still gives rate 1 and 1 July gives
        // rate 2, because days are counted in the start's own offset; for the same reason 1 July
        // is a duplicate and 30 June is not.
        Assert.Null(FeeRateRules.InForce(rates, new DateTime(2023, 12, 31)));
        Assert.Equal(1, FeeRateRules.InForce(rates, new DateTime(2024, 1, 1))!.FeeRateAmount);
        Assert.Equal(1, FeeRateRules.InForce(rates, new DateTime(2024, 6, 30))!.FeeRateAmount);
        Assert.Equal(2, FeeRateRules.InForce(rates, new DateTime(2024, 7, 1))!.FeeRateAmount);
        Assert.Equal(3, FeeRateRules.InForce(rates, new DateTime(2031, 5, 5))!.FeeRateAmount);
        Assert.True(FeeRateRules.IsDuplicate(rates, new DateTime(2024, 7, 1)));
        Assert.False(FeeRateRules.IsDuplicate(rates, new DateTime(2024, 6, 30)));
    }

    [Fact]
    public async Task The_administrator_modifies_a_damage_type_setting_that_the_case_cards_then_read()
    {
        var administrator = new LossEventTypeDamageTypeService(await _server.SignInAdministrator());
        // Picks the one Flood/Building setting from the full list and raises its minimum
        // deductible to 5000.
        var setting = (await administrator.GetAll()).Single(x => x is { LossEventType: LossEventType.Flood, DamageType: DamageType.Building });
        setting.MinDeductibleAmount = 5_000m;
        setting.StandardDeductiblePercent = 0.05m;
        await administrator.Modify(setting);

        var citizen = new LossEventTypeDamageTypeService(await _server.SignInCitizen("0101801240", "Lise Lund"));
        var flood = await citizen.GetAll(LossEventType.Flood);
        Assert.All(flood, x => Assert.Equal(LossEventType.Flood, x.LossEventType));
        Assert.Equal(0.05m, flood.Single(x => x.DamageType == DamageType.Building).StandardDeductiblePercent);
        Assert.Equal(5_000m, flood.Single(x => x.DamageType == DamageType.Building).MinDeductibleAmount);
        // Twelve settings are expected when no loss event type is given, against the Flood subset
        // read above.
        Assert.Equal(12, (await citizen.GetAll((LossEventType?)null)).Count());
        Assert.Equal(Enum.GetValues<DamageType>(), await citizen.GetLossEventTypeDamageTypes(LossEventType.Flood, isInjuredParty: true));
        Assert.Equal(Enum.GetValues<DamageType>(), await citizen.GetUserLossEventTypeDamageTypes());

        // The setting still carries the minimum of 5000 from above, so a maximum of 1000 falls
        // below it and is refused with 400.
        setting.MaxDeductibleAmount = 1_000m;
        var invalid = await Assert.ThrowsAsync<SytenexClientException>(() => administrator.Modify(setting));
        Assert.Equal(HttpStatusCode.BadRequest, invalid.StatusCode);
        Assert.Equal("Min. selvrisiko må ikke være større end max. selvrisiko.", invalid.Message);
    }

    [Fact]
    public async Task The_administrator_adds_and_deletes_expense_categories_and_a_duplicate_is_refused()
    {
        var administrator = new ExpenseCategoryService(await _server.SignInAdministrator());
        var paint = new ExpenseCategoryModel { DamageType = DamageType.Building, ExpenseCategoryName = "Maling/tapet" };
        await administrator.Add(paint);
        // The same name is allowed under two damage types, so the caseworker below sees two
        // entries.
        await administrator.Add(new ExpenseCategoryModel { DamageType = DamageType.FacilityBuilding, ExpenseCategoryName = "Maling/tapet" });

        var caseworker = new ExpenseCategoryService(await _server.SignInProfessional("55555555", "Taksator"));
        Assert.Equal(2, (await caseworker.GetExpenseCategoriesAsync()).Count(x => x.ExpenseCategoryName == "Maling/tapet"));
        // The name differs only in case and a trailing space, and is still refused with 409, so
        // the comparison ignores case and surrounding whitespace.
        var duplicate = await Assert.ThrowsAsync<SytenexClientException>(
            () => administrator.Add(new ExpenseCategoryModel { DamageType = DamageType.Building, ExpenseCategoryName = "maling/tapet " }));
        Assert.Equal(HttpStatusCode.Conflict, duplicate.StatusCode);

        // Deletes only the Building entry; a second delete of the same category answers 404.
        await administrator.Delete(paint);
        var left = await administrator.GetExpenseCategoriesAsync();
        Assert.DoesNotContain(left, x => x is { DamageType: DamageType.Building, ExpenseCategoryName: "Maling/tapet" });
        Assert.Contains(left, x => x is { DamageType: DamageType.FacilityBuilding, ExpenseCategoryName: "Maling/tapet" });
        var gone = await Assert.ThrowsAsync<SytenexClientException>(() => administrator.Delete(paint));
        Assert.Equal(HttpStatusCode.NotFound, gone.StatusCode);
    }

    [Fact]
    public async Task The_administrator_adds_and_deletes_a_checklist_item()
    {
        var checklists = new ChecklistService(await _server.SignInAdministrator());
        await checklists.AddAsync(new ChecklistItemModel { CaseCardType = CaseCardType.SiteSurvey, SortPriority = 1, Text = "Tag billeder af facaden" });

        var item = (await checklists.GetAllAsync())!.Single(x => x.Text == "Tag billeder af facaden");
        Assert.Equal(CaseCardType.SiteSurvey, item.CaseCardType);
        await checklists.DeleteAsync(item.ItemId);

        Assert.DoesNotContain(await checklists.GetAllAsync()!, x => x.ItemId == item.ItemId);
        // A sort priority of 0 lies outside the allowed range of 1 to 1000, so the model is
        // refused with 400.
        var invalid = await Assert.ThrowsAsync<SytenexClientException>(
            () => checklists.AddAsync(new ChecklistItemModel { CaseCardType = CaseCardType.SiteSurvey, SortPriority = 0, Text = "Nul" }));
        Assert.Equal(HttpStatusCode.BadRequest, invalid.StatusCode);
        Assert.Contains("Prioritet skal angives som et tal mellem 1 og 1000.", invalid.Message);
    }

    [Fact]
    public async Task Every_card_type_and_wizard_step_lists_an_instruction_text_that_the_administrator_writes()
    {
        var administrator = await _server.SignInAdministrator();
        (await administrator.PutAsJsonAsync("api/instructions/casecard",
            new CaseCardInstructionModel { Enum = CaseCardType.SiteSurvey, Text = "Aftal besigtigelsen med skadelidte." })).EnsureSuccessStatusCode();

        var instructions = (await administrator.GetFromJsonAsync<InstructionsInfo>("api/instructions"))!;
        // The list has one entry for each enum value, in enum order, whether or not a text was
        // written; Review has none and comes back with empty text.
        Assert.Equal(Enum.GetValues<CaseCardType>(), instructions.CaseCardInstructions.Select(x => x.Enum));
        Assert.Equal(Enum.GetValues<CreateStepEnum>(), instructions.CreationStepInstructions.Select(x => x.Enum));
        Assert.Equal("Aftal besigtigelsen med skadelidte.", instructions.CaseCardInstructions.Single(x => x.Enum == CaseCardType.SiteSurvey).Text);
        Assert.Equal("", instructions.CaseCardInstructions.Single(x => x.Enum == CaseCardType.Review).Text);
    }

    [Fact]
    public async Task A_citizen_is_refused_every_write_and_anyone_signed_out_every_read()
    {
        var citizen = await _server.SignInCitizen("0101801241", "Jens Jensen");
        var writes = new Func<Task>[]
        {
            () => new FeeRateService(citizen).AddAsync(Rate(LossEventType.Flood, FeeRateType.Assessment, January, 1m)),
            () => new LossEventTypeDamageTypeService(citizen).Modify(new LossEventTypeDamageTypeModel { LossEventType = LossEventType.Flood, DamageType = DamageType.Building }),
            () => new ExpenseCategoryService(citizen).Add(new ExpenseCategoryModel { DamageType = DamageType.Building, ExpenseCategoryName = "Tag" }),
            () => new ChecklistService(citizen).AddAsync(new ChecklistItemModel { CaseCardType = CaseCardType.Review, SortPriority = 1, Text = "Nej" })
        };
        // Each citizen write is refused with 403 before anything is stored, and the citizen's read
        // of the fee-rate list is refused too.
        foreach (var write in writes)
            Assert.Equal(HttpStatusCode.Forbidden, (await Assert.ThrowsAsync<SytenexClientException>(write)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await citizen.GetAsync("api/FeeRates")).StatusCode);

        var anonymous = _server.Anonymous();
        // A client with no sign-in gets 401 on every read listed here.
        foreach (var url in new[] { "api/FeeRates/FeeRate?lossEventType=Flood&feeRateType=Assessment&date=20240101", "api/LossEventTypeDamageTypes", "api/ExpenseCategories", "api/checklists" })
            Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.GetAsync(url)).StatusCode);
    }

    /// <summary>Signs a professional in, makes them supervisor (tilsyn) for the loss event types, and signs them in anew to carry the role.</summary>
    private async Task<HttpClient> SignInSupervisor(string cvr, string name, params LossEventType[] lossEventTypes)
    {
        // The first sign-in must come first, because the query below needs exactly one user with
        // this CVR and name and throws otherwise.
        await _server.SignInProfessional(cvr, name);
        using (var scope = _server.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<FenrerixDbContext>();
            var user = await db.Users.SingleAsync(x => x.Cvr == cvr && x.Name == name);
            foreach (var type in lossEventTypes)
                db.UserCompanyRoles.Add(new UserCompanyRole { User = user, Company = db.Companies.Selderix(), Role = db.Roles.Supervisor(type) });
            await db.SaveChangesAsync();
        }
        return await _server.SignInProfessional(cvr, name);
    }

    private static FeeRateModel Rate(LossEventType lossEventType, FeeRateType feeRateType, DateTimeOffset start, decimal amount)
        => new() { LossEventType = lossEventType, FeeRateType = feeRateType, StartDate = start, FeeRateAmount = amount };
}
