/*
 * Shows the case's outstanding messages in a card through SytenexStatusMessagesTemplate. It
 * supplies a "Gå til" link for each message and remedy the template renders, leading to the case
 * page for the message's card type.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Models;

namespace Fenrerix.Client.Pages.CaseFilePages.Overview;

/// <summary>
/// All outstanding items of the case on the overview page. Each item links to the case page where it is resolved.
/// </summary>
public class StatusMessages : ComponentBase
{
    [Parameter]
    public IEnumerable<ClientStatusMessage> AllMessages { get; set; } = [];

    /// <summary>
    /// Taken from a cascade. Only its case file number is used, in the links.
    /// </summary>
    [CascadingParameter]
    public CaseFileModel? CaseFile { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card h-100");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "card-body");
        builder.AddMarkupContent(4, "<div class=\"border-bottom\"><h6 class=\"overview-card-title fw-bold\">Udeståender</h6></div>");
        builder.OpenComponent<SytenexStatusMessagesTemplate>(5);
        builder.AddComponentParameter(6, "Messages", AllMessages);
        builder.AddComponentParameter(7, "IsOverviewMessages", true);
        builder.AddComponentParameter(8, "RemedyTemplate", (RenderFragment<(ClientStatusMessage message, IRemedy remedy)>)(item => link =>
        {
            link.OpenElement(9, "a");
            link.AddAttribute(10, "class", "btn btn-primary text-nowrap");
            link.AddAttribute(11, "href", PageHref(item.message));
            // The remedy's ActionMessage becomes the link's tooltip.
            link.AddAttribute(12, "title", item.remedy.ActionMessage);
            link.AddContent(13, "Gå til");
            link.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// For page "afgoerelser", case number "123" and card id g the link is
    /// "/sager/123/afgoerelser/g", or "/sager/123/afgoerelser" without a card id. An empty page
    /// name or "overblik" gives "/sager/123".
    /// </summary>
    private string PageHref(ClientStatusMessage message)
    {
        var page = CaseCardTypeResolver.GetPage(message.CaseCardType);
        var href = $"/sager/{CaseFile?.CaseFileNumber}";
        if (page is "" or "overblik")
        {
            return href;
        }

        href += "/" + page;
        return message.CaseCardId.HasValue ? $"{href}/{message.CaseCardId}" : href;
    }
}
