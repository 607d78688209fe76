/*
 * Renders a case file's outstanding status messages in one of three states. While CaseFileLoaded
 * is false it shows a spinner. When the case file is loaded but Messages is empty it shows a fixed
 * message row. Otherwise it shows one row per message with its text, deadline and responsible
 * role. Each row's remedies are built from the caller's RemedyTemplate as a RenderFragment and
 * passed to CaseFileAuthorizeView along with the message's responsible role, so that component
 * decides whether the remedy controls appear.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared.CaseFile;
using Fenrerix.Shared;
using Fenrerix.Domain.Core;

namespace Fenrerix.Client.Shared;

public class SytenexStatusMessagesTemplate : ComponentBase
{
    [Parameter]
    public RenderFragment<(ClientStatusMessage message, IRemedy remedy)> RemedyTemplate { get; set; }

    [Parameter]
    public IEnumerable<ClientStatusMessage> Messages { get; set; } = new List<ClientStatusMessage>();

    [Parameter]
    public bool IsOverviewMessages { get; set; }

    [CascadingParameter(Name = "CaseFileLoaded")]
    public bool CaseFileLoaded { get; set; }

    /// <summary>
    /// The id is the message text plus "_dropdown", so "abc" becomes "abc_dropdown". Both the
    /// toggle button and the menu's aria-labelledby use it, and two messages with identical text
    /// get the same id.
    /// </summary>
    private string GetDropdownId(string message)
    {
        return message + "_dropdown";
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (CaseFileLoaded && Messages.Any())
        {
            foreach (var msg in Messages)
            {
                builder.OpenElement(0, "div");
                // When DeadlineExceeded is false, the appended null adds nothing, so the class
                // list is only the base classes plus a trailing space.
                builder.AddAttribute(1, "class", "status-message py-0 pe-3 " + (msg.DeadlineExceeded() ? "exceeded" : null));
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "d-flex flex-row status-message-border border-bottom py-2 justify-content-between");

                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "d-flex flex-column");
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "fw-bold");
                builder.AddContent(8, msg.Message);
                builder.CloseElement();

                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "d-flex flex-row justify-content-start");
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "deadline");
                builder.OpenElement(13, "span");
                builder.AddAttribute(14, "class", msg.DeadlineExceeded() ? "red" : null);
                builder.AddContent(15, "Frist: ");
                // A message without a deadline shows "Ingen" instead of a date, and only the date
                // part of the deadline is formatted.
                builder.AddContent(16, msg.Deadline.HasValue ? DisplayDateExtensions.ToSytenexShortDate(msg.Deadline.Value.Date) : "Ingen");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(17, "div");
                builder.OpenElement(18, "span");
                builder.AddContent(19, "Ansvarlig: ");
                builder.AddContent(20, EnumHelper.GetDisplayNamesOrNull<CaseFileRole>(msg.ResponsibleCaseFileRole));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "d-flex justify-content-end align-items-center ms-2");
                // length is read once per message and captured by the fragment below. Each foreach
                // iteration has its own msg, so every fragment renders its own message even though
                // it runs later, inside CaseFileAuthorizeView.
                var length = msg.Remedies.Count;
                RenderFragment remedies = content =>
                {
                    // Overview mode renders only the first remedy, so it expects Remedies to hold
                    // at least one entry; First throws on an empty list.
                    if (IsOverviewMessages)
                    {
                        content.AddContent(26, RemedyTemplate((msg, msg.Remedies.First())));
                    }
                    else if (length > 1)
                    {
                        // With more than one remedy, the remedies are grouped in a Bootstrap
                        // dropdown whose button and list are tied together through GetDropdownId.
                        content.OpenElement(27, "div");
                        content.AddAttribute(28, "class", "dropdown");
                        content.OpenElement(29, "button");
                        content.AddAttribute(30, "class", "btn btn-primary dropdown-toggle");
                        content.AddAttribute(31, "type", "button");
                        content.AddAttribute(32, "id", GetDropdownId(msg.Message));
                        content.AddAttribute(33, "data-bs-toggle", "dropdown");
                        content.AddAttribute(34, "aria-expanded", "false");
                        content.AddContent(35, "Løs");
                        content.CloseElement();
                        content.OpenElement(36, "ul");
                        content.AddAttribute(37, "class", "dropdown-menu");
                        content.AddAttribute(38, "aria-labelledby", GetDropdownId(msg.Message));
                        foreach (var remedy in msg.Remedies)
                        {
                            content.OpenElement(39, "li");
                            content.AddContent(40, RemedyTemplate((msg, remedy)));
                            content.CloseElement();
                        }
                        content.CloseElement();
                        content.CloseElement();
                    }
                    else
                    {
                        // A single remedy is rendered inline, and with no remedies nothing is
                        // rendered here.
                        foreach (var remedy in msg.Remedies)
                        {
                            content.AddContent(41, RemedyTemplate((msg, remedy)));
                        }
                    }
                };
                // The remedies fragment becomes ChildContent of CaseFileAuthorizeView, which
                // receives the message's responsible role as CaseFileRoles.
                builder.OpenComponent<CaseFileAuthorizeView>(23);
                builder.AddComponentParameter(24, "CaseFileRoles", msg.ResponsibleCaseFileRole);
                builder.AddAttribute(25, "ChildContent", remedies);
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
        }
        else if (CaseFileLoaded)
        {
            // This fixed markup repeats the wrapper structure of a message row, so the empty state
            // lines up with the rows.
            builder.AddMarkupContent(42, "<div class=\"status-message py-0 pe-3\"><div class=\"d-flex flex-row status-message-border border-bottom py-2 justify-content-between\"><div class=\"d-flex flex-column\"><div class=\"fw-bold\">Sagen har ingen udeståender</div></div></div></div>");
        }
        else
        {
            // The spinner is shown whenever CaseFileLoaded is false, whatever Messages holds.
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "spinner-outer");
            builder.OpenComponent<SytenexSpinner>(45);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
