/*
 * Renders a collapsible delete confirmation. A link-styled button opens a panel that holds a
 * warning, an optional list of reasons and a final danger button that raises Clicked. Toggle flips
 * the two private class fields, and the next render writes them into the button and panel class
 * attributes, so the component's own state decides whether the panel shows. DisableDelete and
 * DisableDeleteReasons let the caller block the final button and say why.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.IdentityModel.Tokens;

namespace Fenrerix.Client.Shared;

public class SytenexConfirmDeletePanel : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        // Any attribute the caller sets that matches no parameter is collected in ExtraAttributes
        // and spread onto the outer div.
        __builder.AddMultipleAttributes(1, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<System.String, System.Object>>>(ExtraAttributes));
        __builder.AddAttribute(2, "b-alkksnqkb0");
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "d-flex flex-column align-items-end");
        __builder.AddAttribute(5, "b-alkksnqkb0");
        __builder.OpenElement(6, "button");
        __builder.AddAttribute(7, "class", "btn btn-link link-danger " + _buttonClass);
        __builder.AddAttribute(8, "aria-expanded", "false");
        // aria-controls and the panel's id both use _id, so each instance points at its own panel
        // even when several sit on one page.
        __builder.AddAttribute(9, "aria-controls", _id);
        __builder.AddAttribute(10, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Toggle));
        __builder.AddAttribute(11, "b-alkksnqkb0");
        __builder.AddContent(12, ButtonText);
        __builder.AddMarkupContent(13, " <i class=\"chevron fa fa-chevron-down\" b-alkksnqkb0></i>");
        __builder.CloseElement();
        __builder.AddMarkupContent(14, "\r\n        ");
        __builder.OpenElement(15, "div");
        __builder.AddAttribute(16, "id", _id);
        __builder.AddAttribute(17, "class", "collapse " + _panelClass);
        __builder.AddAttribute(18, "b-alkksnqkb0");
        __builder.OpenElement(19, "div");
        __builder.AddAttribute(20, "class", "d-flex flex-column align-items-end");
        __builder.AddAttribute(21, "b-alkksnqkb0");
        __builder.OpenElement(22, "div");
        __builder.AddAttribute(23, "class", "border-danger text-danger py-3");
        __builder.AddAttribute(24, "b-alkksnqkb0");
        __builder.AddContent(25, WarningText);
        // IsNullOrEmpty also returns true for a null list, so a missing DisableDeleteReasons
        // renders no list and the foreach never runs on null.
        if (!DisableDeleteReasons.IsNullOrEmpty())
        {
            __builder.OpenElement(26, "ul");
            __builder.AddAttribute(27, "b-alkksnqkb0");
            foreach (var disableDeleteReason in DisableDeleteReasons)
            {
                __builder.OpenElement(28, "li");
                __builder.AddAttribute(29, "b-alkksnqkb0");
                __builder.AddContent(30, disableDeleteReason);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(31, "\r\n                ");
        __builder.OpenElement(32, "button");
        // When DisableDelete is true the final button is rendered disabled, but the panel still
        // opens, so the warning and reasons can still be read.
        __builder.AddAttribute(33, "disabled", DisableDelete);
        __builder.AddAttribute(34, "type", "button");
        __builder.AddAttribute(35, "class", "btn btn-danger");
        __builder.AddAttribute(36, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ButtonClicked));
        __builder.AddAttribute(37, "b-alkksnqkb0");
        __builder.AddContent(38, FinalButtonText);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    [Parameter]
    [EditorRequired]
    public string ButtonText { get; set; }

    [Parameter]
    public string WarningText { get; set; }

    [Parameter]
    [EditorRequired]
    public EventCallback Clicked { get; set; }

    [Parameter]
    public bool DisableDelete { get; set; }

    [Parameter]
    public IList<string> DisableDeleteReasons { get; set; }

    private async Task ButtonClicked()
    {
        await Clicked.InvokeAsync();
    }

    /// <summary>
    /// Starts from _buttonClass "collapsed". The first click sets _panelClass to "show", so the
    /// panel's class becomes "collapse show" and it opens. The second click sets it to "", giving
    /// "collapse " and hiding the panel again. While the panel is open the button drops its
    /// "collapsed" class.
    /// </summary>
    private async Task Toggle()
    {
        if (_buttonClass == "collapsed")
        {
            _panelClass = "show";
            _buttonClass = "";
        }
        else
        {
            _panelClass = "";
            _buttonClass = "collapsed";
        }
    }

    /// <summary>
    /// 32 hex digits without hyphens, drawn once per component instance and kept for its lifetime.
    /// </summary>
    private readonly string _id = Guid.NewGuid().ToString("N");

    [Parameter(CaptureUnmatchedValues = true)]
    public IDictionary<string, object> ExtraAttributes { get; set; } = new Dictionary<string, object>();

    /// <summary>
    /// Text of the final button when the caller supplies none.
    /// </summary>
    [Parameter]
    public string FinalButtonText { get; set; } = "Slet";

    /// <summary>
    /// Both fields start in the closed state. _panelClass is appended after the fixed "collapse"
    /// class in the panel's class attribute.
    /// </summary>
    private string _buttonClass = "collapsed";
    private string _panelClass = "collapse";
}
