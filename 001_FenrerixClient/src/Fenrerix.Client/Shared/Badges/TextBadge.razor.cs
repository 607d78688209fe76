/*
 * Renders BadgeText as a padded badge span whose background class comes from BadgeColor, which
 * defaults to "bg-secondary".
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Fenrerix.Client.Shared.Badges;

public class TextBadge : ComponentBase
{
	[Parameter]
	public string BadgeText { get; set; }

	[Parameter]
	public string BadgeColor { get; set; } = "bg-secondary";

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		__builder.OpenElement(0, "span");
		// BadgeColor replaces the default class. For example, "bg-danger" yields the class "badge
		// badge-text bg-danger p-2".
		__builder.AddAttribute(1, "class", "badge badge-text " + BadgeColor + " p-2");
		__builder.AddAttribute(2, "b-v0bysl7yph");
		__builder.AddContent(3, BadgeText);
		__builder.CloseElement();
	}
}
