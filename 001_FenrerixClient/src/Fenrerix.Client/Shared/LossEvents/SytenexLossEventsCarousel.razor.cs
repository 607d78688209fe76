/*
 * Renders a heading and, when loss events exist, a carousel with one SytenexLossEventCard per
 * event. The undeclared-event card always follows. Its column spans the full row when the list is
 * empty, so that card stands alone. The carousel instance is captured into theCarousel after
 * rendering.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Services;
using Fenrerix.Models.CaseCards;
using System.Linq;
using WMBlazorSlickCarousel.WMBSC;

namespace Fenrerix.Client.Shared.LossEvents;

public partial class SytenexLossEventsCarousel : ComponentBase
{
	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		__builder.AddMarkupContent(0, "<div class=\"col-12\" b-gntb7ccu0r><h6 class=\"my-3 fw-bold\" style=\"color: var(--bs-gray-700);\" b-gntb7ccu0r>Vælg hændelse</h6></div>\r\n\r\n");
		__builder.OpenElement(1, "div");
		__builder.AddAttribute(2, "class", "row");
		__builder.AddAttribute(3, "b-gntb7ccu0r");
		// _lossEvents starts as an empty list. While the service call is still pending, a render
		// can show only the undeclared card, and the carousel appears on the render after loading
		// finishes.
		if (_lossEvents.Any())
		{
			__builder.OpenElement(4, "div");
			__builder.AddAttribute(5, "class", "col-lg-9 col-md-8 col-sm-6 col-12");
			__builder.AddAttribute(6, "b-gntb7ccu0r");
			__builder.OpenComponent<BlazorSlickCarousel>(7);
			// configurations is assigned in OnInitializedAsync after the events are loaded, in the
			// same continuation.
			__builder.AddComponentParameter(8, "Configurations", (object?)RuntimeHelpers.TypeCheck<WMBSCInitialSettings>(configurations));
			__builder.AddAttribute(9, "BlazorSlickCarouselContent", (RenderFragment)((RenderTreeBuilder __builder2) =>
			{
				// One card is produced per event, in the order the service returned them.
				foreach (LossEventInfo lossEvent in _lossEvents)
				{
					__builder2.OpenComponent<SytenexLossEventCard>(10);
					__builder2.AddComponentParameter(11, "LossEvent", (object?)RuntimeHelpers.TypeCheck<LossEventInfo>(lossEvent));
					__builder2.CloseComponent();
				}
			}));
			// The reference is set after the component is rendered, so theCarousel stays null
			// until the list is non-empty and has been rendered.
			__builder.AddComponentReferenceCapture(12, (Action<object>)delegate(object __value)
			{
				theCarousel = (BlazorSlickCarousel)__value;
			});
			__builder.CloseComponent();
			__builder.CloseElement();
		}
		__builder.OpenElement(13, "div");
		// Next to the carousel this column takes the remaining grid width. With no events, it
		// takes the whole row.
		__builder.AddAttribute(14, "class", _lossEvents.Any() ? "col-lg-3 col-md-4 col-sm-6 col-12 d-flex justify-content-center" : "col-12");
		__builder.AddAttribute(15, "b-gntb7ccu0r");
		__builder.OpenComponent<SytenexUndeclaredLossEventCard>(16);
		__builder.CloseComponent();
		__builder.CloseElement();
		__builder.CloseElement();
	}
}
