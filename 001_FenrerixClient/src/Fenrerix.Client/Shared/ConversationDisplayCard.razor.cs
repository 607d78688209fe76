/*
 * Renders one conversation as a card. A header lists the participating case-file roles, separated
 * by commas, along with the creation date. Below it, the subject links to the conversation's page
 * under the cascaded case file's number. A notification badge is added only when NotificationCount
 * is positive.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenrerix.Client.Shared;

public class ConversationDisplayCard : ComponentBase
{
    [Parameter]
    public int NotificationCount { get; set; }

    [Parameter, EditorRequired]
    public ConversationInfo Conversation { get; set; }

    /// <summary>
    /// The initializer gives an empty model when no cascading value is supplied, so CaseFileNumber
    /// can be read without a null check.
    /// </summary>
    [CascadingParameter]
    public CaseFileModel CaseFile { get; set; } = new();

    /// <summary>
    /// Used as the card element's id attribute.
    /// </summary>
    private string Id => Conversation.ConversationId.ToString();

    /// <summary>
    /// Every CaseFileRole flag set on the conversation, except None, in enum order. For example,
    /// participants Caseworker and SuperVisor give those two roles.
    /// </summary>
    private IEnumerable<CaseFileRole> ConvoRoles => Enum.GetValues<CaseFileRole>()
            .Where(x => Conversation.ParticipantCaseFileRoles.HasFlag(x) && x != CaseFileRole.None);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card px-4");
        builder.AddAttribute(2, "id", Id);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "card-body");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "d-flex justify-content-between small text-muted fw-bold ");

        builder.OpenElement(7, "div");
        // Writes each role's display name followed by ", " except after the last. For example,
        // three roles give "A, B, C". ConvoRoles is a query, so each access enumerates it again.
        foreach (var (role, index) in ConvoRoles.Select((role, index) => (role, index)))
        {
            builder.AddContent(8, EnumHelper.GetDisplayName<CaseFileRole>(role));
            if (index < ConvoRoles.Count() - 1)
            {
                builder.AddContent(9, ", ");
            }
        }
        builder.CloseElement();

        builder.OpenElement(10, "div");
        builder.AddContent(11, "Oprettet: ");
        builder.AddContent(12, DisplayDateExtensions.ToSytenexDate(Conversation.Created));
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "conversation-title pt-2 d-flex align-items-center");

        builder.OpenComponent<NavLink>(15);
        builder.AddAttribute(16, "class", "fw-bold mb-0");
        // Relative link built from the case file number and the conversation id.
        builder.AddAttribute(17, "href", $"sager/{CaseFile.CaseFileNumber}/beskeder/{Conversation.ConversationId}");
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(link =>
            link.AddContent(19, Conversation.Subject)));
        builder.CloseComponent();

        // Zero or a negative count adds no badge.
        if (NotificationCount > 0)
        {
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "notification-circle");
            builder.AddContent(22, NotificationCount);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
