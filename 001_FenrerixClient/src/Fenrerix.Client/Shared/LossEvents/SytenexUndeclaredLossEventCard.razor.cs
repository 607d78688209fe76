/*
 * Renders a fixed, parameterless card for a loss event that is not among the listed ones.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Fenrerix.Client.Shared.LossEvents;

public class SytenexUndeclaredLossEventCard : ComponentBase
{
	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		// The markup has no handlers or bound values. The "Anmeld" anchor navigates to /anmeld
		// through a normal link, and tabindex 0 makes both the card and the link
		// keyboard-focusable.
		__builder.AddMarkupContent(0, "<div class=\"d-flex justify-content-center\"><div class=\"card low-focus shadow\" tabindex=\"0\"><div class=\"card-body\"><div class=\"d-flex flex-column h-100 justify-content-between\"><div class=\"d-flex align-items-center gap-2 m-2\"><i class=\"fa-regular fa-circle-question fa-2x\"></i>\r\n                    <span><h5 class=\"card-type mb-0\">Uerklæret hændelse</h5>\r\n                        <span class=\"secondary-part\"></span></span></div>\r\n                <div class=\"d-flex flex-column gap-2\"><div><span class=\"text-white\">Start anmeldelse her, hvis skaden ikke vedrører de øvrige hændelser.</span></div>\r\n                    <hr>\r\n                    <div><span class=\"card-postal max-two-lines\">Anden hændelse</span></div>\r\n                    <a href=\"/anmeld\" class=\"btn btn-secondary flex-grow-1 mt-2\" tabindex=\"0\">Anmeld</a></div></div></div></div></div>");
	}
}
