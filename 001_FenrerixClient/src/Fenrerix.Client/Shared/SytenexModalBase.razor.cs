/*
 * Renders the modal frame as plain markup that the d-block class keeps visible, without
 * Bootstrap's JavaScript. The markup is an outer modal div, then a content and dialog div holding
 * the header followed by ChildContent. The close button only invokes the Close callback, so
 * closing or cancelling the modal instance is left to whoever supplies Close.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Fenrerix.Client.Shared;

/// <summary>
/// Bootstrap modal chrome shared by the modals: a header with title and close button, then the modal's own
/// content (which brings its own <c>modal-body</c> and <c>modal-footer</c>).
/// </summary>
public class SytenexModalBase : ComponentBase
{
    [Parameter]
    public string? HeaderTitle { get; set; }

    [Parameter]
    public string? HeaderTitleBold { get; set; }

    [Parameter]
    public EventCallback Close { get; set; }

    [Parameter]
    public bool IsExtraLarge { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal d-block");
        builder.OpenElement(2, "div");
        // When IsExtraLarge is true the modal-xl class is appended; when it is false the null
        // concatenates as nothing and only the base classes remain.
        builder.AddAttribute(3, "class", "modal-content rounded-0 p-1 modal-dialog" + (IsExtraLarge ? " modal-xl" : null));

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "modal-header");
        builder.OpenElement(6, "h5");
        builder.AddAttribute(7, "class", "modal-title");
        // A null or empty HeaderTitle is skipped together with its trailing space. For example,
        // Nyt and tjeklistepunkt render as Nyt followed by a bold tjeklistepunkt.
        if (!string.IsNullOrEmpty(HeaderTitle))
        {
            builder.AddContent(8, HeaderTitle + " ");
        }
        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "fw-bold");
        builder.AddContent(11, HeaderTitleBold);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "type", "button");
        builder.AddAttribute(14, "class", "btn-close");
        builder.AddAttribute(15, "aria-label", "Luk");
        // An unset Close callback does nothing when invoked, so the button then has no effect.
        builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Close.InvokeAsync()));
        builder.CloseElement();
        builder.CloseElement();

        builder.AddContent(17, ChildContent);

        builder.CloseElement();
        builder.CloseElement();
    }
}
