using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Fenrerix.Shared;

namespace Fenrerix.Client.Shared;

public class SideMenuItem : ComponentBase
{
    /// <summary>
    /// Title
    /// </summary>
    [Parameter]
    public string Title { get; set; }
    
    /// <summary>
    /// Icon
    /// </summary>
    [Parameter]
    public string Icon { get; set; }

    /// <summary>
    /// Defines the link-path/href
    /// </summary>
    [Parameter]
    public string HRef { get; set; }

    /// <summary>
    /// Gets or sets a value representing the matching rule that decides whether this NavLink
    /// should be active, based on the current URL. (This is used when the component is rendered
    /// standalone.)
    /// </summary>
    [Parameter]
    public NavLinkMatch Match { get; set; }

    /// <summary>
    /// Page notifications associated with this item.
    /// </summary>
    [Parameter]
    public IList<NotificationInfo> PageNotifications { get; set; } = new List<NotificationInfo>();

    /// <summary>
    /// Number of notifications associated with this item. Determines whether a notification circle should be displayed for this item.
    /// </summary>
    public int NotificationCount => PageNotifications?.Count ?? 0;

    /// <summary>
    /// Get or set the CurrentUri. Supports Auto-routing for razor components.
    /// </summary>
    [CascadingParameter(Name = "CurrentUri")]
    public string CurrentUri { get; set; }

    /// <summary>
    /// NavigationManager for the page
    /// </summary>
    [Inject]
    private NavigationManager NavigationManager { get; set; }
    
    /// <summary>
    /// Gets whether this component is the current page?
    /// </summary>
    public string ActiveClass {
        get {
            // HRef is resolved against the base URI before comparing. A null CurrentUri becomes
            // empty and never matches an absolute href, so no item is active.
            return ShouldMatch(NavigationManager.ToAbsoluteUri(HRef).ToString(), CurrentUri ?? "") ? "active" : "";
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "li");
        builder.AddAttribute(1, "class", ActiveClass);
        builder.OpenElement(2, "a");
        builder.AddAttribute(3, "href", HRef);
        builder.AddAttribute(4, "class", "item-link");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "icon-wrapper");
        builder.OpenElement(7, "i");
        builder.AddAttribute(8, "class", "nohover fa-light " + Icon);
        builder.CloseElement();
        builder.OpenElement(9, "i");
        builder.AddAttribute(10, "class", "hover fa-solid " + Icon);
        builder.CloseElement();
        // Nothing is rendered for zero notifications. NotificationCount is also 0 when
        // PageNotifications is null.
        if (NotificationCount > 0)
        {
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "notification-circle");
            builder.AddContent(13, NotificationCount);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenElement(14, "p");
        builder.AddAttribute(15, "class", "small");
        builder.AddContent(16, Title);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Requests a render so ActiveClass is re-evaluated against the new CurrentUri or HRef.
    /// </summary>
    protected override Task OnParametersSetAsync()
    {
        StateHasChanged();
        return base.OnParametersSetAsync();
    }


    /// <summary>
    /// Active when the URIs are equal ignoring case, when only the href has an extra trailing
    /// slash, or, under Prefix matching, when the current URI continues the href past a separator.
    /// </summary>
    private bool ShouldMatch(string? _hrefAbsolute, string currentUriAbsolute)
    {
        if (_hrefAbsolute == null)
        {
            return false;
        }

        if (EqualsHrefExactlyOrIfTrailingSlashAdded(_hrefAbsolute, currentUriAbsolute))
        {
            return true;
        }

        // NavLinkMatch.Prefix is the enum's zero value, so an item whose Match is never set uses
        // prefix matching.
        if (Match == NavLinkMatch.Prefix && IsStrictlyPrefixWithSeparator(currentUriAbsolute, _hrefAbsolute))
        {
            return true;
        }

        return false;
    }

    private bool EqualsHrefExactlyOrIfTrailingSlashAdded(string _hrefAbsolute, string currentUriAbsolute)
    {
        if (string.Equals(currentUriAbsolute, _hrefAbsolute, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        if (currentUriAbsolute.Length == _hrefAbsolute.Length - 1)
        {
            // Special case: highlight links to http://host/path/ even if you're
            // at http://host/path (with no trailing slash)
            //
            // This is because the router accepts an absolute URI value of "same
            // as base URI but without trailing slash" as equivalent to "base URI",
            // which in turn is because it's common for servers to return the same page
            // for http://host/vdir as they do for host://host/vdir/ as it's no
            // good to display a blank page in that case.
            if (_hrefAbsolute[_hrefAbsolute.Length - 1] == '/'
                && _hrefAbsolute.StartsWith(currentUriAbsolute, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    private static bool IsStrictlyPrefixWithSeparator(string value, string prefix)
    {
        var prefixLength = prefix.Length;
        // The value must be strictly longer. Equal strings are already handled by the exact
        // comparison.
        if (value.Length <= prefixLength)
        {
            return false;
        }

        return value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
               && (
                   // Only match when there's a separator character either at the end of the
                   // prefix or right after it.
                   // Example: "/abc" is treated as a prefix of "/abc/def" but not "/abcdef"
                   // Example: "/abc/" is treated as a prefix of "/abc/def" but not "/abcdef"
                   prefixLength == 0
                   || !char.IsLetterOrDigit(prefix[prefixLength - 1])
                   || !char.IsLetterOrDigit(value[prefixLength])
               );
    }
}
