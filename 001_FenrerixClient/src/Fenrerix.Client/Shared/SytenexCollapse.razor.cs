/*
 * Renders a single-item Bootstrap accordion: a header button with an optional icon and a title
 * that toggles a collapsible body holding ChildContent. Each instance generates one id, from which
 * the parent, header and body ids are derived, so that several instances on a page each target
 * their own body. DefaultCollapsed sets only the initial state, through the button's class and
 * aria-expanded and the body's show class. Later toggling is done by Bootstrap's script through
 * the data-bs attributes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Domain.Core;

namespace Fenrerix.Client.Shared;

public class SytenexCollapse : ComponentBase
{
    private const string ScopeAttribute = "b-un8m715dft";

    [Parameter]
    public string Title { get; set; }

    [Parameter]
    public string IconClass { get; set; }

    [Parameter]
    public bool IsStatusMessageGroup { get; set; }

    [Parameter]
    public bool IsSearchFilterTree { get; set; }

    [Parameter]
    public RenderFragment ChildContent { get; set; }

    [Parameter]
    public string Class { get; set; } = "";

    /// <summary>
    /// Generated once per instance as an underscore plus 32 hex digits. It stays stable across
    /// re-renders, so the target selectors keep matching.
    /// </summary>
    private readonly string _id = $"_{Guid.NewGuid():N}";

    [Parameter]
    public bool DefaultCollapsed { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var headerId = "(" + _id + ")header";
        var childId = _id + "child";

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "accordion shadow-sm");
        builder.AddAttribute(2, "id", _id + "parent");
        builder.AddAttribute(3, ScopeAttribute);

        builder.OpenElement(4, "div");
        // When the flag is false, the conditional yields null, which concatenates as an empty
        // string and leaves only a trailing space in the class list.
        builder.AddAttribute(5, "class", "accordion-item " + (IsStatusMessageGroup ? "status-accordion-item" : null));
        builder.AddAttribute(6, ScopeAttribute);

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "accordion-header");
        builder.AddAttribute(9, "id", headerId);
        builder.AddAttribute(10, ScopeAttribute);

        builder.OpenElement(11, "button");
        // The collapsed class and aria-expanded are both derived from DefaultCollapsed, keeping
        // the button's look and its accessibility state consistent at first render.
        builder.AddAttribute(12, "class", "accordion-button p-2 " + (IsStatusMessageGroup ? "status-accordion-button" : null) + " " + (DefaultCollapsed ? "collapsed" : null));
        builder.AddAttribute(13, "type", "button");
        builder.AddAttribute(14, "data-bs-toggle", "collapse");
        builder.AddAttribute(15, "data-bs-target", "#" + childId);
        builder.AddAttribute(16, "aria-expanded", DefaultCollapsed ? "false" : "true");
        builder.AddAttribute(17, "aria-controls", childId);
        builder.AddAttribute(18, ScopeAttribute);

        if (!IconClass.IsNullOrWhiteSpace())
        {
            builder.OpenElement(19, "i");
            builder.AddAttribute(20, "class", IconClass + " me-2");
            builder.AddAttribute(21, ScopeAttribute);
            builder.CloseElement();
        }

        builder.OpenElement(22, "h6");
        builder.AddAttribute(23, "class", "mb-0 collapse-title fw-bold");
        builder.AddAttribute(24, ScopeAttribute);
        builder.AddContent(25, Title);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(26, "\r\n        ");

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "id", childId);
        // The show class is the inverse of the button's collapsed class. For example,
        // DefaultCollapsed = true renders the button as collapsed and the body hidden.
        builder.AddAttribute(29, "class", "accordion-collapse collapse  " + (DefaultCollapsed ? null : "show") + " " + (IsStatusMessageGroup ? "status-accordion-button-body" : null));
        builder.AddAttribute(30, "aria-labelledby", headerId);
        builder.AddAttribute(31, "data-bs-parent", "#" + _id + "parent");
        builder.AddAttribute(32, ScopeAttribute);

        builder.OpenElement(33, "div");
        // Body padding is removed for status groups and search filter trees, and kept for every
        // other use.
        builder.AddAttribute(34, "class", "accordion-body " + (IsStatusMessageGroup || IsSearchFilterTree ? "p-0" : null) + " ");
        builder.AddAttribute(35, ScopeAttribute);
        builder.AddContent(36, ChildContent);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
