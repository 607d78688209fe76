/*
 * Wraps child content in a wrapping flex row with small gaps, so the badges placed inside flow
 * onto new lines and stay vertically centred.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Fenrerix.Client.Shared.Badges;

public class BadgeContainer : ComponentBase
{
	[Parameter]
	public RenderFragment ChildContent { get; set; }

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		__builder.OpenElement(0, "div");
		__builder.AddAttribute(1, "class", "d-flex flex-wrap align-items-center gap-1");
		__builder.AddContent(2, ChildContent);
		__builder.CloseElement();
	}
}
