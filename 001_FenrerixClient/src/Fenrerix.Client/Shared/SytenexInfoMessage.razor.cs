/*
 * Shows ChildContent inside a Bootstrap info alert with an info icon, using the smaller p-2
 * padding when LessPadding is set.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Fenrerix.Client.Shared
{
    public class SytenexInfoMessage : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            // When LessPadding is false, concatenating null leaves the base classes with a
            // trailing space.
            __builder.AddAttribute(1, "class", "alert alert-info shadow-sm d-flex align-items-center " + (LessPadding ? "p-2" : null));
            __builder.AddAttribute(2, "role", "alert");
            __builder.AddMarkupContent(3, "<i class=\"fa-lg fa-regular fa-circle-info text-primary me-3\"></i>");
            __builder.OpenElement(4, "div");
            __builder.AddContent(5, ChildContent);
            __builder.CloseElement();
            __builder.CloseElement();
        }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public bool LessPadding { get; set; }
    }
}
