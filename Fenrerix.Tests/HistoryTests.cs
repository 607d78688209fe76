/*
 * Exercises case-card history against the real server. Cards are changed through
 * CaseCardCrudApiClient as the caseworker, and CaseFileService then reads the timeline of one
 * card, the timeline of the whole case, and the case file as it stood at an entry's
 * UtcPointInTime. The timelines come newest first. What a user sees depends on the card types
 * their role may read, and users outside the case are refused.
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
/// The history of the case cards through the client's own CaseFileService against the real server: the timeline of a
/// case and of one card, and the case file as it was at a point of the timeline ("Vis version").
/// </summary>
public class HistoryTests : IClassFixture<FenrerixServer>
{
    private readonly FenrerixServer _server;

    public HistoryTests(FenrerixServer server) => _server = server;

    [Fact]
    public async Task A_card_changed_twice_lists_its_versions_and_the_case_file_as_it_was_shows_the_old_values()
    {
        var c = await NewCase();
        // The last argument, "DamagedObject", selects the card-type endpoint that the generic
        // client calls.
        var damagedObjects = new CaseCardCrudApiClient<DamagedObjectCaseCardModel>(c.Caseworker, new CaseFileService(c.Caseworker), "DamagedObject");
        // The card is fetched again before each change, so the second change builds on the first.
        foreach (var title in new[] { "Kælder og stue", "Hele huset" })
        {
            var card = await damagedObjects.GetAsync(c.Id, c.DamagedObjectId);
            card.Title = title;
            await damagedObjects.ModifyAsync(c.Id, card);
        }

        var history = new CaseFileService(c.Caseworker);
        var versions = (await history.GetHistoricCaseCardsByCaseCardIdAsync(c.Id, c.DamagedObjectId))!.ToList();
        // Two changes give three entries, and the version the wizard stored is also listed as
        // Changed.
        Assert.Equal([TimelineEntryType.Changed, TimelineEntryType.Changed, TimelineEntryType.Changed], versions.Select(x => x.TimelineEntryType));
        // Index 0 is the newest entry, the caseworker's last change.
        Assert.Equal("Ida Sagsbehandler", versions[0].ChangedByUser);
        Assert.All(versions, x => Assert.Equal(CaseCardType.DamagedObject, x.CaseCardType));

        // Finds the filed damaged object by id among all cards of the case file as it was.
        string TitleIn(CaseFileModel caseFile) => caseFile.CaseCardsModels().OfType<DamagedObjectCaseCardModel>().Single(x => x.CaseCardId == c.DamagedObjectId).Title!;
        // The oldest entry shows the wizard's "Kælder", the middle one shows the first change, and
        // the newest shows the second change.
        Assert.Equal("Kælder", TitleIn(await history.GetHistoricCaseFileAsync(c.Id, versions[2].UtcPointInTime)));
        Assert.Equal("Kælder og stue", TitleIn(await history.GetHistoricCaseFileAsync(c.Id, versions[1].UtcPointInTime)));
        Assert.Equal("Hele huset", TitleIn(await history.GetHistoricCaseFileAsync(c.Id, versions[0].UtcPointInTime)));
    }

    [Fact]
    public async Task The_case_timeline_shows_created_changed_and_deleted_cards_the_user_may_read()
    {
        var c = await NewCase();
        var notes = new CaseCardCrudApiClient<InternalNotesCaseCardModel>(c.Caseworker, new CaseFileService(c.Caseworker), "InternalNotes");
        // The internal note is later used to show that the citizen's timeline leaves out cards her
        // role may not read.
        var noteId = await notes.AddAsync(c.Id, new() { Comment = "Kun for sagsbehandlere" });
        var damagedObjects = new CaseCardCrudApiClient<DamagedObjectCaseCardModel>(c.Caseworker, new CaseFileService(c.Caseworker), "DamagedObject");
        var garageId = await damagedObjects.AddAsync(c.Id, new() { Title = "Garage", DamageType = DamageType.FacilityBuilding, ExpectedDamageAssessment = 50000 });
        // Deleting the garage right after adding it makes the deletion the newest timeline entry.
        await damagedObjects.DeleteAsync(c.Id, garageId);

        var timeline = (await new CaseFileService(c.Caseworker).GetHistoricCaseCardsAsync(c.Id))!.ToList();
        Assert.Equal(TimelineEntryType.Deleted, timeline[0].TimelineEntryType);
        Assert.Equal(garageId, timeline[0].CaseCardId);
        // The description is "Skade vedrørende: " followed by the deleted card's title.
        Assert.Equal("Skade vedrørende: Garage", timeline[0].Description);
        Assert.Equal("Ida Sagsbehandler", timeline[0].ChangedByUser);
        Assert.Contains(timeline, x => x.CaseCardId == c.DamagedObjectId && x.TimelineEntryType == TimelineEntryType.Changed);
        // At the entry before the deletion the garage still exists. At the deletion's own point in
        // time it is gone.
        var beforeDeletion = await new CaseFileService(c.Caseworker).GetHistoricCaseFileAsync(c.Id, timeline[1].UtcPointInTime);
        Assert.Contains(beforeDeletion.CaseCardsModels(), x => x.CaseCardId == garageId);
        Assert.DoesNotContain((await new CaseFileService(c.Caseworker).GetHistoricCaseFileAsync(c.Id, timeline[0].UtcPointInTime)).CaseCardsModels(),
            x => x.CaseCardId == garageId);

        var citizenTimeline = (await new CaseFileService(c.Citizen).GetHistoricCaseCardsAsync(c.Id))!;
        Assert.DoesNotContain(citizenTimeline, x => x.CaseCardId == noteId);
        Assert.Contains(timeline, x => x.CaseCardId == noteId);
        Assert.Contains(citizenTimeline, x => x.CaseCardId == c.DamagedObjectId);
        // A citizen with no part in the case gets 403. ThrowsAsync demands exactly
        // HttpRequestException.
        var stranger = await _server.SignInCitizen(_server.NextCpr(), "Fremmed Person");
        var refused = await Assert.ThrowsAsync<HttpRequestException>(() => new CaseFileService(stranger).GetHistoricCaseCardsAsync(c.Id));
        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
    }

    private Task<FenrerixServer.FiledCase> NewCase() => _server.FileCase();

}
