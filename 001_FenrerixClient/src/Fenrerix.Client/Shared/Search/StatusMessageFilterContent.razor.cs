/*
 * Renders the display name of one status message option as a filter label inside a padded flex
 * column.
 */
using Fenrerix.Domain.Core;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Fenrerix.Client.Shared.Search
{
    public class StatusMessageFilterContent : ComponentBase
    {
        /// <summary>
        /// Marked both required and EditorRequired, so a descriptor must be supplied; only its
        /// DisplayName is rendered.
        /// </summary>
        [Parameter, EditorRequired]
        public required EnumDescriptor<string> StatusMessageFilter { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column pe-3");

            builder.OpenElement(2, "div");
            builder.OpenElement(3, "span");
            builder.AddContent(4, StatusMessageFilter.DisplayName);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
