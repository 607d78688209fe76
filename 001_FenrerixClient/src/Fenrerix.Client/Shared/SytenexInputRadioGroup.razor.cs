/*
 * Renders one radio button per entry of Values, each sharing a per-instance name so the browser
 * lets only one be checked. A click calls OnValueChanged, which raises ValueChanged with that item
 * and then OnChange. Value is never set here, so the checked state moves only when the parent
 * passes the new Value back. The label is marked required from the bound member's Required
 * attribute or the IsRequired flag. A ValidationMessage for ValueExpression follows the options.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Fenrerix.Client.Shared;

public class SytenexInputRadioGroup<TValue> : ComponentBase
{
    [Parameter][EditorRequired] public string Label { get; set; }
    [Parameter] public IList<TValue> Values { get; set; }
    [Parameter] public bool IsReadOnly { get; set; }
    [Parameter] public TValue Value { get; set; }
    [Parameter] public Func<TValue, string> DisplayNameSelector { get; set; }
    /// <summary>
    /// Nullable, so an unset callback is null and OnValueChanged skips it.
    /// </summary>
    [Parameter] public EventCallback<TValue>? ValueChanged { get; set; }
    [Parameter] public EventCallback OnChange { get; set; }
    [Parameter] public bool IsRequired { get; set; }
    [Parameter] public Expression<Func<TValue>> ValueExpression { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public IDictionary<string, object> ExtraAttributes { get; set; }

    private bool _isRequired;
    /// <summary>
    /// Used as the name attribute of every radio input, which groups them.
    /// </summary>
    private string _id = $"_{Guid.NewGuid().ToString("N")}";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddMultipleAttributes(1, ExtraAttributes);
        if (!string.IsNullOrEmpty(Label))
        {
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", _isRequired ? "form-label form-label-required" : "form-label");
            builder.AddContent(4, Label);
            builder.CloseElement();
        }
        // A null Values renders no options, but the label and validation message still appear.
        foreach (var item in Values ?? new List<TValue>())
        {
            // A fresh GUID is made for each item on every render; it only has to pair each input
            // with its label within that render.
            var itemId = $"_{Guid.NewGuid().ToString("N")}";
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "form-check");
            builder.OpenElement(7, "input");
            builder.AddAttribute(8, "disabled", IsReadOnly);
            builder.AddAttribute(9, "class", "form-check-input");
            builder.AddAttribute(10, "type", "radio");
            builder.AddAttribute(11, "name", _id);
            builder.AddAttribute(12, "id", itemId);
            // DisplayNameSelector is called without a null check, so it must be supplied whenever
            // Values has entries.
            builder.AddAttribute(13, "aria-label", DisplayNameSelector(item));
            // Checked relies on item.Equals(Value), so reference types compare by their Equals
            // implementation; a null Value leaves every option unchecked.
            builder.AddAttribute(14, "checked", Value != null && item.Equals(Value));
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await OnValueChanged(item)));
            builder.CloseElement();
            builder.AddMarkupContent(16, "\r\n            ");
            builder.OpenElement(17, "label");
            builder.AddAttribute(18, "class", "form-check-label");
            builder.AddAttribute(19, "for", itemId);
            builder.AddContent(20, DisplayNameSelector(item));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenComponent<ValidationMessage<TValue>>(21);
        builder.AddComponentParameter(22, "For", ValueExpression);
        builder.CloseComponent();
        builder.CloseElement();
    }
    
    protected override void OnParametersSet()
    {
        base.OnParametersSet();
        
        // When ValueExpression is missing or not a member access, IsRequired is ignored and
        // _isRequired keeps its previous value.
        if (ValueExpression != null && ValueExpression.Body is MemberExpression me)
        {
            _isRequired = me.Member.GetCustomAttribute<RequiredAttribute>() != null || IsRequired;
        }
    }

    private async Task OnValueChanged(TValue arg)
    {
        if (ValueChanged != null)
        {
            await ValueChanged.Value.InvokeAsync(arg);
        }

        await OnChange.InvokeAsync();
    }
}
