/*
 * Shows up to five of the newest timeline entries passed in by the parent, inside a card. A
 * spinner appears while the list is null and a notice when it is empty. Otherwise each entry gets
 * a row with its date and time, its description and who made the change. Each row links to the
 * changed card unless the entry is a deletion.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Shared;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.Pages.CaseFilePages.Overview;

/// <summary>
/// The most recently changed case cards on the overview page, each linking to the card.
/// </summary>
public class LatestChanges : ComponentBase
{
    /// <summary>
    /// Caps the number of rows. With eight entries, the five with the latest ChangedDate are shown,
    /// newest first.
    /// </summary>
    private const int ShownEntries = 5;

    [Parameter]
    public string? CaseFileNumber { get; set; }

    /// <summary>
    /// The newest timeline entry of each case card; null while loading.
    /// </summary>
    [Parameter]
    public List<TimelineEntryModel>? OverviewEntries { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card mt-4");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "card-body");
        builder.AddMarkupContent(4, "<div class=\"border-bottom\"><h6 class=\"overview-card-title fw-bold\">Seneste ændringer</h6></div>");

        if (OverviewEntries == null)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "spinner-outer");
            builder.OpenComponent<SytenexSpinner>(7);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (!OverviewEntries.Any())
        {
            builder.AddMarkupContent(8, "<div class=\"py-2 fw-bold\">Sagen har ingen ændringer</div>");
        }
        else
        {
            foreach (var entry in OverviewEntries.OrderByDescending(x => x.ChangedDate).Take(ShownEntries))
            {
                var isDeleted = entry.TimelineEntryType == TimelineEntryType.Deleted;
                // Deleted gives "Slettet af", AttachmentChanged gives "Bilag ændret af", and every
                // other type gives "Ændret af". The text is later followed by ": " and
                // ChangedByUser.
                var changeText = isDeleted ? "Slettet af" : entry.TimelineEntryType == TimelineEntryType.AttachmentChanged ? "Bilag ændret af" : "Ændret af";

                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "d-flex flex-row gap-3 border-bottom py-2");
                builder.OpenElement(11, "div");
                // Deleted entries get the text-deleted class on the date column as well as on the
                // description.
                builder.AddAttribute(12, "class", "d-flex flex-column text-nowrap " + (isDeleted ? "text-deleted" : "text-mute"));
                builder.OpenElement(13, "span");
                builder.AddContent(14, entry.ChangedDate.ToSytenexShortDate());
                builder.CloseElement();
                builder.OpenElement(15, "span");
                builder.AddContent(16, entry.ChangedDate.ToSytenexTime());
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "d-flex flex-column");
                // A deleted entry's description is plain text with no link.
                if (isDeleted)
                {
                    builder.OpenElement(19, "span");
                    builder.AddAttribute(20, "class", "fw-bold text-deleted");
                    builder.AddContent(21, entry.Description);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(22, "a");
                    builder.AddAttribute(23, "class", "fw-bold");
                    builder.AddAttribute(24, "href", CardHref(entry));
                    builder.AddContent(25, entry.Description);
                    builder.CloseElement();
                }
                builder.OpenElement(26, "span");
                builder.AddAttribute(27, "class", "text-mute change-text");
                builder.AddContent(28, changeText + ": " + entry.ChangedByUser);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the link from the page name that CaseCardTypeResolver gives for the card type. An
    /// empty name or "overblik" links to the case root. Any other name adds the page and the card
    /// id, so case "123", page "parter" and card id g give "/sager/123/parter/g".
    /// </summary>
    private string CardHref(TimelineEntryModel entry)
    {
        var page = CaseCardTypeResolver.GetPage(entry.CaseCardType);
        return page is "" or "overblik"
            ? $"/sager/{CaseFileNumber}"
            : $"/sager/{CaseFileNumber}/{page}/{entry.CaseCardId}";
    }
}
