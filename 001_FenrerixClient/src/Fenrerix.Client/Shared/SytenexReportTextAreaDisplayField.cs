/*
 * Renders a read-only labelled field for multi-line text, with the label above and the value in
 * bold, or nothing when Hidden is true. Unlike the plain string field, the value is converted to
 * HTML and inserted as markup. An absent value shows as an empty span rather than as substitute
 * text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.IdentityModel.Tokens;

namespace Fenrerix.Client.Shared
{
    public class SytenexReportTextAreaDisplayField : ComponentBase
    {
        readonly string _id = Guid.NewGuid().ToString("N");
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (!Hidden)
            {
                __builder.OpenElement(0, "div");
                __builder.AddMultipleAttributes(1, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(ExtraAttributes));
                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "class", "d-flex flex-column");
                __builder.OpenElement(4, "label");
                __builder.AddContent(5, Label);
                __builder.CloseElement();
                __builder.AddMarkupContent(6, "\r\n            ");
                __builder.OpenElement(7, "span");
                __builder.AddAttribute(8, "class", "fw-bold");
                // The MarkupString cast makes Blazor insert the string as HTML instead of encoding
                // it, so the output of GenerateHtmlString is rendered as markup.
                __builder.AddContent(9, (MarkupString)ValueString);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }

        private string ValueString => StringToString(Value);

        [Parameter]
        public string Label { get; set; }

        [Parameter]
        public string Value { get; set; }

        [Parameter]
        public bool Hidden { get; set; }

        [Parameter(CaptureUnmatchedValues = true)]
        public IReadOnlyDictionary<string, object> ExtraAttributes { get; set; }

        /// <summary>
        /// Null or empty input returns an empty string before GenerateHtmlString is reached.
        /// </summary>
        public static string StringToString(string val)
        {
            if (val.IsNullOrEmpty())
            {
                return "";
            }

            return TextToHtmlExtensions.GenerateHtmlString(val);
        }
    }
}
