/*
 * Text input that writes its bound value on every keystroke through oninput, rather than on change
 * as the base InputText does, so the bound value and validation update while typing.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace Fenrerix.Client.Shared
{
    public class CustomInputText : InputText
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "input");
            builder.AddMultipleAttributes(1, AdditionalAttributes);
            builder.AddAttribute(2, "class", CssClass);
            builder.AddAttribute(3, "value", BindConverter.FormatValue(CurrentValueAsString));
            builder.AddAttribute(4, "oninput", EventCallback.Factory.CreateBinder<string?>(this, __value => CurrentValueAsString = __value, CurrentValueAsString));
            // Tells the renderer that this event updates the value attribute, so diffing does not
            // overwrite text the user is typing.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
        }
    }
}
