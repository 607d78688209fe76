/*
 * Covers notifications, status messages and mails against the shared server. Most tests seed a
 * company and a loss event through DI scopes, make a caseworker with the Caseworker helper, file a
 * claim with the client's CaseFileService, and read the results through client services. AddCard
 * and the conversation test skip HTTP: they write entities, dispatch the domain event themselves
 * and save again. The last test runs the server's StatusMessageService.Compute on an in-memory
 * CaseFile and passes its output through the client. Every test uses its own CVR and CPR numbers
 * because the class shares one database.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Domain;
using Fenrerix.Domain.CaseCards;
using Fenrerix.Domain.Core;
using Fenrerix.Domain.DomainEvents;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Server.Data;
using Fenrerix.Shared;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ClientCaseFileService = Fenrerix.Client.Services.CaseFileService;
using StatusMessageService = Fenrerix.Server.CaseFiles.StatusMessageService;

namespace Fenrerix.Tests;

public class NotificationAndStatusMessageTests : IClassFixture<FenrerixServer>
{
    private readonly FenrerixServer _server;

    public NotificationAndStatusMessageTests(FenrerixServer server) => _server = server;

    [Fact]
    public async Task A_citizen_files_a_claim_and_the_companys_caseworker_is_notified_pages_through_and_marks_it_read()
    {
        // The same CVR names the company and signs in its caseworker.
        var company = await AddInsuranceCompany("Havbrand Forsikring", "41000011");
        var lossEvent = await AddLossEvent("Skybrud Taastrup", LossEventType.Flood, "2630");
        // The caseworker's role is for Flood, the type of the loss event the claim refers to.
        var caseworker = new NotificationService(await Caseworker(company, LossEventType.Flood, "41000011", "Sara Sagsbehandler"));
        var citizen = await _server.SignInCitizen("0101701111", "Karen Jensen");

        var caseFileNumber = await new ClientCaseFileService(citizen).CreateWizardCaseFileAsync(Claim(company, lossEvent, "0101701111", "Karen Jensen", "2630"));

        var newest = await caseworker.GetNewestNotificationsAsync();
        // TotalNotificationCount counts unread notifications: 1 here and 0 after marking read. The
        // paged list keeps the notification with HasBeenRead set.
        Assert.Equal(1, newest.TotalNotificationCount);
        var notification = Assert.Single(newest.NewestNotificationInfos);
        Assert.Equal(caseFileNumber, notification.CaseFileNumber);
        Assert.Equal("Ny sag er oprettet: Karen Jensen", notification.Text);
        Assert.Equal("anmeldelse", NotificationTypeResolver.GetPage(notification.NotificationType));
        Assert.Equal(notification.NotificationId, Assert.Single((await caseworker.GetPagedNotificationsAsync(1)).Items).NotificationId);
        var caseFileId = await CaseFileId(caseFileNumber!);
        // The case-file list shows only unread notifications, so it is empty after marking read.
        Assert.Single((await caseworker.GetCaseFileNotifications(caseFileId))!);

        await caseworker.MarkAsRead(notification.NotificationId);

        Assert.Equal(0, (await caseworker.GetNewestNotificationsAsync()).TotalNotificationCount);
        Assert.True(Assert.Single((await caseworker.GetPagedNotificationsAsync(1)).Items).HasBeenRead);
        Assert.Empty((await caseworker.GetCaseFileNotifications(caseFileId))!);
        // The filing citizen receives no notification of her own claim.
        Assert.Equal(0, (await new NotificationService(citizen).GetNewestNotificationsAsync()).TotalNotificationCount);
    }

    [Fact]
    public async Task The_notifications_come_newest_first_a_page_at_a_time()
    {
        var (client, caseFileNumber) = await FileClaimAsNewCitizen("0101701112", "Niels Side");
        using (var scope = _server.Services.CreateScope())
        {
            var userId = await UserIdByCpr(scope, "0101701112");
            var notifications = scope.ServiceProvider.GetRequiredService<INotificationRepository>();
            // Adds 25 notifications, each saved before the next. With 20 to a page, page 1 holds
            // "Besked 25" down to "Besked 6", page 2 holds "Besked 5" to "Besked 1", and
            // TotalPages is 2.
            for (var i = 1; i <= 25; i++)
            {
                notifications.Add(userId, await CaseFileId(caseFileNumber), $"Besked {i}", null, null);
                await scope.ServiceProvider.GetRequiredService<FenrerixDbContext>().SaveChangesAsync();
            }
        }
        var service = new NotificationService(client);

        // Passing null for the page number returns the first page.
        var (first, pagination) = await service.GetPagedNotificationsAsync(null);
        var (second, _) = await service.GetPagedNotificationsAsync(2);

        Assert.Equal(["Besked 25", "Besked 24"], first.Take(2).Select(x => x.Text));
        Assert.Equal(20, first.Count);
        Assert.Equal(["Besked 5", "Besked 4", "Besked 3", "Besked 2", "Besked 1"], second.Select(x => x.Text));
        Assert.Equal(25, pagination!.TotalCount);
        Assert.Equal(2, pagination.TotalPages);
        // All 25 are unread, and filing added none for this citizen, so the count is exactly the
        // seeded 25.
        Assert.Equal(25, (await service.GetNewestNotificationsAsync()).TotalNotificationCount);
    }

    [Fact]
    public async Task Only_ones_own_notification_is_marked_read_and_an_unknown_case_or_notification_is_not_found()
    {
        var company = await AddInsuranceCompany("Kystsikring Forsikring", "41000012");
        var lossEvent = await AddLossEvent("Stormflod Køge", LossEventType.StormSurge, "4600");
        var caseworker = new NotificationService(await Caseworker(company, LossEventType.StormSurge, "41000012", "Sune Sagsbehandler"));
        var citizen = await _server.SignInCitizen("0101701113", "Ole Olsen");
        await new ClientCaseFileService(citizen).CreateWizardCaseFileAsync(Claim(company, lossEvent, "0101701113", "Ole Olsen", "4600"));
        var notification = Assert.Single((await caseworker.GetNewestNotificationsAsync()).NewestNotificationInfos);

        // The citizen may not mark the caseworker's notification read (403), and an unknown id
        // gives 404. The notification stays unread, as the later count of 1 shows.
        var refused = await Assert.ThrowsAsync<SytenexClientException>(() => new NotificationService(citizen).MarkAsRead(notification.NotificationId));
        var unknown = await Assert.ThrowsAsync<SytenexClientException>(() => caseworker.MarkAsRead(Guid.NewGuid()));
        // A raw GET so the status and the body text "Sagen findes ikke." can be checked.
        var unknownCase = await citizen.GetAsync($"api/Notifications/CaseFile/{Guid.NewGuid()}");

        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, unknownCase.StatusCode);
        Assert.Equal("Sagen findes ikke.", await unknownCase.Content.ReadAsStringAsync());
        Assert.Equal(1, (await caseworker.GetNewestNotificationsAsync()).TotalNotificationCount);
        // A client that never signed in gets 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await _server.Anonymous().GetAsync("api/Notifications/?pageNumber=1")).StatusCode);
    }

    [Fact]
    public async Task A_claim_with_an_undeclared_event_shows_the_caseworker_its_outstanding_items_with_their_remedies()
    {
        var company = await AddInsuranceCompany("Tørvejr Forsikring", "41000013");
        var caseworkerClient = await Caseworker(company, LossEventType.Flood, "41000013", "Tina Sagsbehandler");
        var citizen = await _server.SignInCitizen("0101701114", "Hanne Hansen");
        // A null loss event id makes WizardClaim send an undeclared Flood event.
        var claim = Claim(company, null, "0101701114", "Hanne Hansen", "2630");
        var caseFileNumber = await new ClientCaseFileService(citizen).CreateWizardCaseFileAsync(claim);
        var caseFileId = await CaseFileId(caseFileNumber!);

        var messages = await new ClientStatusMessageService(new ClientStatusMessages(), caseworkerClient).GetStatusMessages(caseFileId);

        // The messages arrive in this order. The undeclared event is the caseworker's to mend by
        // editing the event card, and the pending approval falls to SuperVisor.
        Assert.Equal(
            ["Sagen refererer til en uerklæret hændelse.", "Sagen afventer tilknytning af sagsbehandler.",
             "Hændelsen afventer godkendelse af sekretariat."],
            messages.Select(x => x.Message));
        var undeclared = messages[0];
        Assert.Equal("Redigér hændelse", Assert.Single(undeclared.Remedies).ActionMessage);
        Assert.Equal(CaseCardType.LossEvent, undeclared.CaseCardType);
        Assert.Equal(CaseFileRole.Caseworker, undeclared.ResponsibleCaseFileRole);
        Assert.Equal("Tilføj sagsbehandler", Assert.Single(messages[1].Remedies).ActionMessage);
        Assert.Equal(CaseFileRole.SuperVisor, messages[2].ResponsibleCaseFileRole);
    }

    [Fact]
    public async Task A_damage_location_outside_the_events_postcodes_is_outstanding_stored_for_the_case_list_and_gone_once_mended()
    {
        var company = await AddInsuranceCompany("Østkyst Forsikring", "41000014");
        // The event covers 8000-8210 while the claim's postcode is 2630, so the postcode rule is
        // stored for the case.
        var lossEvent = await AddLossEvent("Terror Aarhus", LossEventType.Terror, "8000-8210");
        var caseworkerClient = await Caseworker(company, LossEventType.Terror, "41000014", "Torben Sagsbehandler");
        var citizen = await _server.SignInCitizen("0101701115", "Mette Madsen");
        var caseFileNumber = await new ClientCaseFileService(citizen).CreateWizardCaseFileAsync(Claim(company, lossEvent, "0101701115", "Mette Madsen", "2630"));
        var caseFileId = await CaseFileId(caseFileNumber!);
        Assert.Contains("DamageLocationPostalCodeNotWithinLossEventPostalCodes", await StoredMethodNames(caseFileId));
        var service = new ClientStatusMessageService(new ClientStatusMessages(), caseworkerClient);

        // Picks out the postcode message among the others.
        var outside = Assert.Single(await service.GetStatusMessages(caseFileId), x => x.Message!.StartsWith("Postnummer for skadested"));

        // The remedies come in this order, and DamageLocation cards resolve to the "anmeldelse"
        // page.
        Assert.Equal(["Vælg anden hændelse", "Redigér skadested"], outside.Remedies.Select(x => x.ActionMessage));
        Assert.Equal(CaseCardType.DamageLocation, outside.CaseCardType);
        Assert.Equal("anmeldelse", CaseCardTypeResolver.GetPage(outside.CaseCardType));

        using (var scope = _server.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<FenrerixDbContext>();
            (await db.LossEvents.SingleAsync(x => x.LossEventId == lossEvent)).AffectedZipCodes = "2630, 8000-8210";
            await db.SaveChangesAsync();
        }
        Assert.DoesNotContain(await service.GetStatusMessages(caseFileId), x => x.Message!.StartsWith("Postnummer for skadested"));
        Assert.DoesNotContain("DamageLocationPostalCodeNotWithinLossEventPostalCodes", await StoredMethodNames(caseFileId));
        Assert.Contains("NoCaseworker", await StoredMethodNames(caseFileId));
    }

    [Fact]
    public async Task Status_messages_are_read_by_their_roles_only_and_kept_from_strangers()
    {
        var (injuredParty, caseFileNumber) = await FileClaimAsNewCitizen("0101701116", "Ib Ibsen");
        var caseFileId = await CaseFileId(caseFileNumber);
        var stranger = await _server.SignInCitizen("0101701117", "Fremmed Person");

        var forInjuredParty = await new ClientStatusMessageService(new ClientStatusMessages(), injuredParty).GetStatusMessages(caseFileId);
        // Raw GETs let the status codes and body texts be checked.
        var forbidden = await stranger.GetAsync($"api/CaseFiles/{caseFileId}/StatusMessages");
        var unknown = await stranger.GetAsync($"api/CaseFiles/{Guid.NewGuid()}/StatusMessages");
        var anonymous = await _server.Anonymous().GetAsync($"api/CaseFiles/{caseFileId}/StatusMessages");

        // The injured party reads no messages on this case.
        Assert.Empty(forInjuredParty);
        Assert.Equal(HttpStatusCode.Forbidden, forbidden.StatusCode);
        Assert.Equal("Du har ikke adgang til sagen.", await forbidden.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
        Assert.Equal("Sagen findes ikke.", await unknown.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
    }

    [Fact]
    public async Task A_card_change_notifies_the_other_participants_who_may_read_the_card_on_its_page()
    {
        var company = await AddInsuranceCompany("Kortændring Forsikring", "41000015");
        var lossEvent = await AddLossEvent("Skybrud Ishøj", LossEventType.Flood, "2635");
        var caseworker = new NotificationService(await Caseworker(company, LossEventType.Flood, "41000015", "Karl Sagsbehandler"));
        var citizenClient = await _server.SignInCitizen("0101701118", "Lone Lund");
        var citizen = new NotificationService(citizenClient);
        var caseFileId = await CaseFileId((await new ClientCaseFileService(citizenClient).CreateWizardCaseFileAsync(Claim(company, lossEvent, "0101701118", "Lone Lund", "2635")))!);
        var newest = Assert.Single((await caseworker.GetNewestNotificationsAsync()).NewestNotificationInfos);
        // The new-case notification is marked read so that only card notifications are left
        // unread.
        await caseworker.MarkAsRead(newest.NotificationId);

        // The assignment's value is the new card, so the lambda returns it.
        var notes = await AddCard(caseFileId, caseFile => caseFile.InternalNotesCaseCard = new InternalNotesCaseCard());
        var damagedObject = await AddCard(caseFileId, caseFile =>
        {
            var card = new DamagedObjectCaseCard { Title = "Carport", DamageType = DamageType.Building };
            caseFile.DamagedObjectCaseCards.Add(card);
            return card;
        });

        var forCaseworker = (await caseworker.GetNewestNotificationsAsync()).NewestNotificationInfos;
        var forCitizen = Assert.Single((await citizen.GetNewestNotificationsAsync()).NewestNotificationInfos);
        // Newest first: the damaged object, then the internal notes. The citizen is notified only
        // of the damaged object, and the two cards resolve to different pages.
        Assert.Equal([damagedObject.CaseCardId, notes.CaseCardId], forCaseworker.Select(x => x.EntityId));
        Assert.Equal("Sagskortet \"Skade vedrørende: Carport\" er tilføjet", forCaseworker[0].Text);
        Assert.Equal("anmeldelse", NotificationTypeResolver.GetPage(forCaseworker[0].NotificationType));
        Assert.Equal("overblik", NotificationTypeResolver.GetPage(forCaseworker[1].NotificationType));
        Assert.Equal(damagedObject.CaseCardId, forCitizen.EntityId);
    }

    [Fact]
    public async Task A_filed_claim_is_receipted_by_mail_and_a_notification_is_mailed_unless_the_user_turned_it_off()
    {
        var company = await AddInsuranceCompany("Kvittering Forsikring", "41000017");
        var lossEvent = await AddLossEvent("Skybrud Valby", LossEventType.Flood, "2500");
        var citizen = await _server.SignInCitizen("0101701130", "Per Post");
        var caseFileNumber = (await new ClientCaseFileService(citizen).CreateWizardCaseFileAsync(Claim(company, lossEvent, "0101701130", "Per Post", "2500")))!;
        var receipt = Assert.Single(_server.Mails("skadelidt@example.dk"), x => x.Contains(caseFileNumber));
        Assert.Contains("Sagen behandles af Kvittering Forsikring.", receipt);
        Assert.Contains($"http://localhost/sager/{caseFileNumber}", receipt);

        var users = new UserService(citizen);
        var profile = (await users.GetUserProfileAsync())!;
        profile.Email = "per.post@example.dk";
        await users.UpdateUserProfileAsync(profile);
        var caseFileId = await CaseFileId(caseFileNumber);
        // Each call creates a new card, so the same function can add two carports.
        Func<CaseFile, CaseCard> carportAdded = caseFile =>
        {
            var card = new DamagedObjectCaseCard { Title = "Carport", DamageType = DamageType.Building };
            caseFile.DamagedObjectCaseCards.Add(card);
            return card;
        };
        // Sent to the profile email just set, with a link to the card on the "anmeldelse" page.
        var carport = await AddCard(caseFileId, carportAdded);
        profile.DisableEmailNotifications = true;
        await users.UpdateUserProfileAsync(profile);
        // With email notifications turned off, this second card sends no mail, so exactly one mail
        // remains.
        await AddCard(caseFileId, carportAdded);

        var mail = Assert.Single(_server.Mails("per.post@example.dk"));
        Assert.Contains("Sagskortet \"Skade vedrørende: Carport\" er tilføjet", mail);
        Assert.Contains($"/sager/{caseFileNumber}/anmeldelse/{carport.CaseCardId}", mail);
    }

    [Fact]
    public async Task A_message_notifies_the_other_participants_of_the_conversation()
    {
        var company = await AddInsuranceCompany("Samtale Forsikring", "41000016");
        var lossEvent = await AddLossEvent("Skybrud Albertslund", LossEventType.Flood, "2620");
        var caseworkerClient = await Caseworker(company, LossEventType.Flood, "41000016", "Bente Sagsbehandler");
        var caseworker = new NotificationService(caseworkerClient);
        var citizenClient = await _server.SignInCitizen("0101701119", "Jens Jensen");
        var caseFileId = await CaseFileId((await new ClientCaseFileService(citizenClient).CreateWizardCaseFileAsync(Claim(company, lossEvent, "0101701119", "Jens Jensen", "2620")))!);
        var conversationId = Guid.NewGuid();

        using (var scope = _server.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<FenrerixDbContext>();
            // SingleAsync throws unless exactly one user has this name.
            var caseworkerId = await db.Users.Where(x => x.Name == "Bente Sagsbehandler").Select(x => x.UserId).SingleAsync();
            var conversation = new Conversation
            {
                CaseFileId = caseFileId, ConversationId = conversationId, Subject = "Kælderen",
                ParticipantCaseFileRoles = CaseFileRole.InjuredParty | CaseFileRole.Caseworker
            };
            // The message is linked to the conversation both by id and by navigation.
            var message = new Message
            {
                CaseFileId = caseFileId, ConversationId = conversationId, Conversation = conversation, MessageId = Guid.NewGuid(),
                UserId = caseworkerId, CreatedByRole = CaseFileRole.Caseworker, Text = "Hvornår kan vi komme?"
            };
            db.Add(conversation);
            db.Add(message);
            await db.SaveChangesAsync();
            var events = scope.ServiceProvider.GetRequiredService<IDomainEventService>();
            // Dispatches the event as the message endpoint would, then saves again so changes made
            // during dispatch are stored.
            events.Enqueue(new MessageAddedEvent(message));
            await events.DispatchAllEvents();
            await db.SaveChangesAsync();
        }

        var forCitizen = Assert.Single((await new NotificationService(citizenClient).GetNewestNotificationsAsync()).NewestNotificationInfos);
        Assert.Equal("Ny besked i \"Kælderen\"", forCitizen.Text);
        Assert.Equal(conversationId, forCitizen.EntityId);
        Assert.Equal("beskeder", NotificationTypeResolver.GetPage(forCitizen.NotificationType));
        // The writer, the caseworker, is not notified of her own message.
        Assert.DoesNotContain((await caseworker.GetNewestNotificationsAsync()).NewestNotificationInfos, x => x.EntityId == conversationId);
    }

    [Fact]
    public async Task The_rules_follow_the_case_from_the_claim_through_the_assessment_and_every_message_maps_to_a_client_remedy()
    {
        var caseFile = new CaseFile { CaseFileId = Guid.NewGuid() };
        // A whitespace-only policy number counts as missing. Its message is fourth, with the lead
        // insurance card's id as a one-element JSON array.
        var insurance = new LeadInsuranceCaseCard { InsurancePolicyNumber = " " };
        caseFile.LeadInsuranceCaseCard = insurance;
        Assert.Equal(["NoInjuredParty", "NoDamageLocation", "NoDamagedObject", "InsurancePolicyMissing", "NoCaseworker"],
            StatusMessageService.Compute(caseFile).Select(x => x.MethodName));
        Assert.Equal($"[\"{insurance.CaseCardId}\"]", StatusMessageService.Compute(caseFile)[3].ParametersJson);

        var kitchen = new DamagedObjectCaseCard { Title = "Køkken" };
        var cellar = new DamagedObjectCaseCard { Title = "Kælder" };
        // Only the cellar is assessed, so the kitchen is reported with its id and title and falls
        // to the local assessor.
        var assessment = new DamageAssessmentCaseCard(true) { DamagedObjectCaseCardId = cellar.CaseCardId };
        caseFile.DamagedObjectCaseCards.AddRange([kitchen, cellar]);
        caseFile.DamageAssessmentCaseCards.Add(assessment);
        // With a local assessor card present, NoLocalAssessor is not reported.
        caseFile.LocalAssessorCaseCards.Add(new LocalAssessorCaseCard());
        // An undeclared drought asks for a DroughtEventReport card.
        caseFile.LossEventCaseCard = new LossEventCaseCard { IsDeclared = false, UndeclaredLossEventType = LossEventType.Drought };
        var messages = StatusMessageService.Compute(caseFile);

        var missing = Assert.Single(messages, x => x.MethodName == "MissingDamageAssessment");
        Assert.Equal([kitchen.CaseCardId.ToString(), "Køkken"], JsonSerializer.Deserialize<string[]>(missing.ParametersJson));
        Assert.Equal(CaseFileRole.LocalAssessor, missing.ResponsibleCaseFileRole);
        Assert.True(missing.ReadCaseFileRole.HasFlag(CaseFileRole.LocalAssessor));
        Assert.Contains(messages, x => x.MethodName == "NoEventReport" && x.CaseCardType == CaseCardType.DroughtEventReport);
        Assert.Contains(messages, x => x.MethodName == "MissingInjuredPartyAssessmentHearingCard" && x.ParametersJson.Contains(assessment.CaseCardId.ToString()));
        Assert.DoesNotContain(messages, x => x.MethodName == "NoLocalAssessor");

        // Once a hearing card exists for the assessment, the case awaits the injured party's
        // approval card.
        var hearing = new InjuredPartyAssessmentHearingCaseCard { DamageAssessmentCaseCardId = assessment.CaseCardId };
        caseFile.InjuredPartyAssessmentHearingCaseCards.Add(hearing);
        var awaitingAnswer = Assert.Single(StatusMessageService.Compute(caseFile), x => x.MethodName == "MissingInjuredPartyAssessmentHearingApprovalCard");
        Assert.Equal(CaseFileRole.InjuredParty, awaitingAnswer.ResponsibleCaseFileRole);

        // Serializes the models with web options, as the server's JSON would be, and passes them
        // through the client. Equal counts show the client turns every computed message into one
        // of its own.
        var json = JsonSerializer.Serialize(StatusMessageService.Compute(caseFile).Select(StatusMessageService.ToModel), JsonSerializerOptions.Web);
        var client = new ClientStatusMessageService(new ClientStatusMessages(), new HttpClient(new FixedResponse(json)) { BaseAddress = new Uri("http://localhost/") });
        Assert.Equal(StatusMessageService.Compute(caseFile).Count, (await client.GetStatusMessages(caseFile.CaseFileId)).Count);

        // A closed case-completion card leaves no outstanding items.
        caseFile.CaseCompletionCaseCard = new CaseCompletionCaseCard { Status = CaseStatusEnum.Closed };
        Assert.Empty(StatusMessageService.Compute(caseFile));
    }

    /// <summary>
    /// The claim as the wizard sends it, with an empty LastChangeTransaction on each card: the server's model validation
    /// requires one (CaseCardModel declares it non-nullable), which the wizard does not send.
    /// </summary>
    private static CaseFileWizardModel Claim(Guid companyId, Guid? lossEventId, string cpr, string name, string postalCode)
    {
        var claim = WizardClaim(companyId, lossEventId, cpr, name, postalCode);
        foreach (var card in new CaseCardModel[] { claim.LossEventCaseCard!, claim.LeadInsuranceCaseCard!, claim.InjuredPartyCaseCard!, claim.DamageLocationCaseCard! }
                     .Concat(claim.DamagedObjectCaseCards))
            card.LastChangeTransaction = new UserTransactionInfo();
        return claim;
    }

    private static CaseFileWizardModel WizardClaim(Guid companyId, Guid? lossEventId, string cpr, string name, string postalCode) => new()
    {
        LossEventCaseCard = lossEventId is { } id
            ? new LossEventCaseCardModel { IsDeclared = true, LossEventId = id }
            : new LossEventCaseCardModel
            {
                IsDeclared = false, LossEventType = LossEventType.Flood, LossEventDate = DateTime.Today.AddDays(-3),
                LossEventDescription = "Skybrud over kvarteret"
            },
        LeadInsuranceCaseCard = new LeadInsuranceCaseCardModel
        {
            InsuranceCompanyId = companyId, InsurancePolicyNumber = "P-1234", ClaimsFiledDate = DateTimeOffset.Now
        },
        InjuredPartyCaseCard = new InjuredPartyCaseCardModel
        {
            Name = name, Address = "Taastrup Hovedgade 86", City = "Taastrup", PostalCode = postalCode, Country = "Danmark",
            PhoneNumber = "43581000", Email = "skadelidt@example.dk", Cpr = cpr
        },
        DamageLocationCaseCard = new DamageLocationCaseCardModel
        {
            AccessAddressId = Guid.NewGuid(), Address = "Taastrup Hovedgade 86", City = "Taastrup", PostalCode = postalCode,
            MunicipalityName = "Høje-Taastrup", MunicipalityCode = "0169", Country = "Danmark"
        },
        DamagedObjectCaseCards = [new DamagedObjectCaseCardModel { Title = "Kælder", DamageType = DamageType.Building }]
    };

    /// <summary>
    /// A claim filed by a new citizen with the CPR number on a loss event and company of its own.
    /// </summary>
    private async Task<(HttpClient Citizen, string CaseFileNumber)> FileClaimAsNewCitizen(string cpr, string name)
    {
        // The CPR without its first two digits becomes the CVR. For example, "0101701112" gives
        // "01701112", so each citizen's company is distinct.
        var company = await AddInsuranceCompany($"Selskab {cpr}", cpr[2..]);
        // The drought event has no zip codes.
        var lossEvent = await AddLossEvent($"Hændelse {cpr}", LossEventType.Drought, null);
        var citizen = await _server.SignInCitizen(cpr, name);
        return (citizen, (await new ClientCaseFileService(citizen).CreateWizardCaseFileAsync(Claim(company, lossEvent, cpr, name, "2630")))!);
    }

    private async Task<Guid> AddInsuranceCompany(string name, string cvr)
    {
        using var scope = _server.Services.CreateScope();
        var company = scope.ServiceProvider.GetRequiredService<IInsuranceCompanyRepository>()
            .Add(name, cvr, true, "Klausdalsbrovej 601", "Ballerup", "2750", "70112233", "post@example.dk", null);
        await scope.ServiceProvider.GetRequiredService<FenrerixDbContext>().SaveChangesAsync();
        return company.CompanyId;
    }

    private async Task<Guid> AddLossEvent(string title, LossEventType type, string? zipCodes)
    {
        using var scope = _server.Services.CreateScope();
        var lossEvent = scope.ServiceProvider.GetRequiredService<ILossEventRepository>()
            .Add(title, type, DateTime.Today.AddDays(-3), DateTimeOffset.Now.AddMonths(3), zipCodes);
        await scope.ServiceProvider.GetRequiredService<FenrerixDbContext>().SaveChangesAsync();
        return lossEvent.LossEventId;
    }

    /// <summary>
    /// A professional of the company made caseworker for the loss event type, signed in after the grant.
    /// </summary>
    private async Task<HttpClient> Caseworker(Guid companyId, LossEventType type, string cvr, string name)
    {
        // This first sign-in creates the user so it can be found by name. The role is granted
        // next, and a second sign-in returns a client whose session carries it.
        await _server.SignInProfessional(cvr, name);
        using (var scope = _server.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<FenrerixDbContext>();
            var userId = await db.Users.Where(x => x.Name == name).Select(x => x.UserId).SingleAsync();
            db.UserCompanyRoles.Add(new UserCompanyRole { UserId = userId, CompanyId = companyId, RoleName = RoleNames.CaseWorker(type) });
            await db.SaveChangesAsync();
        }
        return await _server.SignInProfessional(cvr, name);
    }

    /// <summary>
    /// Adds a card to the case file and dispatches its added event, as a case-card endpoint does.
    /// </summary>
    private async Task<CaseCard> AddCard(Guid caseFileId, Func<CaseFile, CaseCard> add)
    {
        // Loads the case file through the repository and attaches the card to it by both
        // navigation and id. The card is stamped with a system-user transaction and saved. The
        // event is dispatched afterwards, and a second save stores what the dispatch changed.
        using var scope = _server.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<FenrerixDbContext>();
        var caseFile = await scope.ServiceProvider.GetRequiredService<ICaseFileRepository>().GetCaseFiles().SingleAsync(x => x.CaseFileId == caseFileId);
        var card = add(caseFile);
        card.CaseFile = caseFile;
        card.CaseFileId = caseFileId;
        card.LastChangeTransaction = new UserTransaction { UserId = AbstractUser.SystemUserId, Timestamp = DateTimeOffset.Now };
        db.Add(card);
        await db.SaveChangesAsync();
        var events = scope.ServiceProvider.GetRequiredService<IDomainEventService>();
        // The event's type argument must be the card's runtime type, so it is built by reflection.
        // For example, DamagedObjectCaseCard gives CaseCardAddedEvent<DamagedObjectCaseCard>,
        // constructed with the card and CaseFileRole.Caseworker.
        events.Enqueue((IDomainEvent)Activator.CreateInstance(typeof(CaseCardAddedEvent<>).MakeGenericType(card.GetType()), card, CaseFileRole.Caseworker)!);
        await events.DispatchAllEvents();
        await db.SaveChangesAsync();
        return card;
    }

    private async Task<Guid> CaseFileId(string caseFileNumber)
    {
        using var scope = _server.Services.CreateScope();
        // SingleAsync throws if no case has this number.
        return await scope.ServiceProvider.GetRequiredService<FenrerixDbContext>().CaseFiles
            .Where(x => x.CaseFileNumber == caseFileNumber).Select(x => x.CaseFileId).SingleAsync();
    }

    private static Task<Guid> UserIdByCpr(IServiceScope scope, string cpr)
        => scope.ServiceProvider.GetRequiredService<FenrerixDbContext>().Users.Where(x => x.Cpr == cpr).Select(x => x.UserId).SingleAsync();

    private async Task<List<string>> StoredMethodNames(Guid caseFileId)
    {
        using var scope = _server.Services.CreateScope();
        // Reads the status messages stored in the database for the case, as opposed to those
        // returned over HTTP.
        return await scope.ServiceProvider.GetRequiredService<FenrerixDbContext>().StatusMessages
            .Where(x => x.CaseFileId == caseFileId).Select(x => x.MethodName).ToListAsync();
    }

    /// <summary>
    /// Answers every request with 200 and the fixed JSON.
    /// </summary>
    private class FixedResponse(string json) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            => Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") });
    }
}
