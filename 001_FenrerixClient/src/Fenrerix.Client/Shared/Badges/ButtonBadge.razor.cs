/*
 * Renders a compact badge that shows BadgeText next to an icon-only button, and forwards the
 * button's clicks to OnClick. Setting OutlineColorVariable switches the badge from a filled
 * secondary background to a white, bordered style with dark text, and feeds the border colour
 * through a CSS custom property.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Fenrerix.Client.Shared.Badges;

public class ButtonBadge : ComponentBase
{
	[Parameter]
	public string BadgeText { get; set; }

	[Parameter]
	public string AriaLabel { get; set; }

	[Parameter]
	public EventCallback<MouseEventArgs> OnClick { get; set; }

	[Parameter]
	public string Icon { get; set; }

	[Parameter]
	public string OutlineColorVariable { get; set; }

	/// <summary>
	/// Outline mode depends only on the value being non-null, so an empty string still selects the
	/// outlined style.
	/// </summary>
	private bool _isOutlineBadge => OutlineColorVariable != null;

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		__builder.OpenElement(0, "div");
		__builder.AddAttribute(1, "class", "badge d-flex flex-row align-items-center " + ((_isOutlineBadge) ? "text-dark bg-white use-border" : "bg-secondary"));
		// The style is written in both modes. For example, "--brand" gives
		// "--b-color:var(--brand);", and null gives "--b-color:var();".
		__builder.AddAttribute(2, "style", "--b-color:var(" + OutlineColorVariable + ");");
		__builder.AddAttribute(3, "b-gok5teuh2i");
		__builder.OpenElement(4, "span");
		__builder.AddAttribute(5, "class", "ms-1 align-middle");
		__builder.AddAttribute(6, "b-gok5teuh2i");
		__builder.AddContent(7, BadgeText);
		__builder.CloseElement();
		__builder.AddMarkupContent(8, "\r\n    ");
		__builder.OpenElement(9, "button");
		__builder.AddAttribute(10, "type", "button");
		// The icon colour follows the badge mode: dark on the white outline, light on the filled
		// badge.
		__builder.AddAttribute(11, "class", "btn badge-button " + ((_isOutlineBadge) ? "text-dark" : "text-light") + " p-0 mx-1");
		__builder.AddAttribute(12, "aria-label", AriaLabel);
		__builder.AddAttribute<MouseEventArgs>(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
		__builder.AddAttribute(14, "b-gok5teuh2i");
		__builder.OpenElement(15, "i");
		// Icon is used as a CSS class list, and the fixed alignment and padding classes are
		// appended after it.
		__builder.AddAttribute(16, "class", Icon + " align-middle ps-1");
		__builder.AddAttribute(17, "b-gok5teuh2i");
		__builder.CloseElement();
		__builder.CloseElement();
		__builder.CloseElement();
	}
}
