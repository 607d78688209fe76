/*
 * Checks, without a server, how the domain case cards answer role-based read, modify and delete
 * questions, how the read filter drops cards a role may not see, and that a card reports its own
 * type and header.
 */
using Fenrerix.Domain;
using Fenrerix.Domain.CaseCards;
using Fenrerix.Domain.Core;

namespace Fenrerix.Tests;

public class CaseCardAuthorizationTests
{
    [Fact]
    public void Only_the_named_roles_may_read_a_card_and_fewer_may_change_it()
    {
        var card = new AdditionalInformationCaseCard();
        var notes = new InternalNotesCaseCard();

        // The additional-information card is readable by the injured party but changeable only by
        // staff roles; internal notes are hidden from the injured party altogether.
        Assert.True(card.IsAuthorizedToRead(CaseFileRole.InjuredParty));
        Assert.True(card.IsAuthorizedToModify(CaseFileRole.Caseworker));
        Assert.False(card.IsAuthorizedToModify(CaseFileRole.InjuredParty));
        Assert.False(card.IsAuthorizedToDelete(CaseFileRole.LocalAssessor));
        Assert.True(notes.IsAuthorizedToRead(CaseFileRole.Caseworker));
        Assert.False(notes.IsAuthorizedToRead(CaseFileRole.InjuredParty));
    }

    [Fact]
    public void Only_readable_cards_are_let_through()
    {
        var cards = new CaseCard[] { new AdditionalInformationCaseCard(), new InternalNotesCaseCard() };

        // ToList runs the filter before Single inspects it; of the two cards only the
        // additional-information one passes for the injured party.
        var readable = cards.WhereIsAuthorizedToRead(CaseFileRole.InjuredParty).ToList();

        Assert.IsType<AdditionalInformationCaseCard>(Assert.Single(readable));
    }

    [Fact]
    public void A_card_knows_its_type_and_header()
    {
        var card = new ComplaintCaseCard();

        Assert.Equal(CaseCardType.Complaint, card.GetCaseCardType());
        // The header is the Danish display text and is compared as an exact string.
        Assert.Equal("Klage", card.CaseCardHeader);
    }
}
