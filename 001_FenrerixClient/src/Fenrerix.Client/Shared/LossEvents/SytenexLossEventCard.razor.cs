/*
 * Renders one loss event as a Bootstrap card. The card shows an icon chosen from the event type,
 * the type's display name and event date, the title, the claims filing deadline and the affected
 * zip codes. A link at the bottom carries the event's DeclaredLossEventId in the query string.
 * Nothing renders while LossEvent is null, so a parent can place the card before its data arrives.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.Shared.LossEvents;

/// <summary>
/// Card for one declared loss event in the front page carousel; "Anmeld" starts the claim wizard for that event.
/// </summary>
public class SytenexLossEventCard : ComponentBase
{
	[Parameter]
	public LossEventInfo LossEvent { get; set; }

	/// <summary>
	/// Maps each of the four handled LossEventType values to a Font Awesome icon class, and any
	/// type without a case here gets the question-mark icon.
	/// </summary>
	private string Icon => LossEvent.LossEventType switch
	{
		LossEventType.StormSurge => "fa-water",
		LossEventType.Flood => "fa-house-flood-water",
		LossEventType.Drought => "fa-sun",
		LossEventType.Terror => "fa-burst",
		_ => "fa-circle-question"
	};

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		// The early return comes before any frame is opened, so the tree stays balanced. It also
		// keeps Icon from dereferencing a null LossEvent.
		if (LossEvent == null)
		{
			return;
		}

		__builder.OpenElement(0, "div");
		__builder.AddAttribute(1, "class", "d-flex justify-content-center");
		__builder.OpenElement(2, "div");
		__builder.AddAttribute(3, "class", "card low-focus shadow");
		__builder.AddAttribute(4, "tabindex", "0");
		__builder.OpenElement(5, "div");
		__builder.AddAttribute(6, "class", "card-body");
		__builder.OpenElement(7, "div");
		__builder.AddAttribute(8, "class", "d-flex flex-column h-100 justify-content-between");

		__builder.OpenElement(9, "div");
		__builder.AddAttribute(10, "class", "d-flex align-items-center gap-2 m-2");
		__builder.OpenElement(11, "i");
		// For example, a Flood event yields the class fa-regular fa-house-flood-water fa-2x.
		__builder.AddAttribute(12, "class", "fa-regular " + Icon + " fa-2x");
		__builder.CloseElement();
		__builder.OpenElement(13, "span");
		__builder.OpenElement(14, "h5");
		__builder.AddAttribute(15, "class", "card-type mb-0");
		__builder.AddContent(16, LossEvent.LossEventType.GetDisplayName());
		__builder.CloseElement();
		__builder.OpenElement(17, "span");
		__builder.AddAttribute(18, "class", "secondary-part");
		__builder.AddContent(19, LossEvent.EventDate.ToSytenexDate());
		__builder.CloseElement();
		__builder.CloseElement();
		__builder.CloseElement();

		__builder.OpenElement(20, "div");
		__builder.AddAttribute(21, "class", "d-flex flex-column gap-2");
		__builder.OpenElement(22, "div");
		__builder.OpenElement(23, "span");
		__builder.AddAttribute(24, "class", "text-white");
		__builder.AddContent(25, LossEvent.Title);
		__builder.CloseElement();
		__builder.CloseElement();
		__builder.OpenElement(26, "div");
		__builder.OpenElement(27, "span");
		__builder.AddAttribute(28, "class", "small");
		__builder.AddContent(29, "Anmeldelsesfrist: ");
		__builder.AddContent(30, LossEvent.ClaimsFilingDeadline.ToSytenexDate());
		__builder.CloseElement();
		__builder.CloseElement();
		__builder.AddMarkupContent(31, "<hr>");
		__builder.OpenElement(32, "div");
		__builder.OpenElement(33, "span");
		__builder.AddAttribute(34, "class", "card-postal max-two-lines");
		// The title attribute carries the raw zip code list as hover text. When the list is null
		// or blank, the visible text is the placeholder instead of an empty Postnumre label.
		__builder.AddAttribute(35, "title", LossEvent.AffectedZipCodes);
		__builder.AddContent(36, string.IsNullOrWhiteSpace(LossEvent.AffectedZipCodes) ? "Ingen postnumre angivet" : "Postnumre: " + LossEvent.AffectedZipCodes);
		__builder.CloseElement();
		__builder.CloseElement();
		__builder.OpenElement(37, "a");
		// The id is concatenated without escaping as the value of the haendelse query parameter.
		__builder.AddAttribute(38, "href", "/anmeld?haendelse=" + LossEvent.DeclaredLossEventId);
		__builder.AddAttribute(39, "class", "btn btn-secondary flex-grow-1 mt-2");
		__builder.AddAttribute(40, "tabindex", "0");
		__builder.AddContent(41, "Anmeld");
		__builder.CloseElement();
		__builder.CloseElement();

		// These four closes end, in order, the column wrapper, the card body, the card and the
		// centring wrapper.
		__builder.CloseElement();
		__builder.CloseElement();
		__builder.CloseElement();
		__builder.CloseElement();
	}
}
