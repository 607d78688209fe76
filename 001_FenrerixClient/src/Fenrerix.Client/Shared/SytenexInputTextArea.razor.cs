/*
 * Adds a label and a ValidationMessage around Blazor's InputTextArea, stretched to fill its flex
 * parent with a 70px minimum height. Edits go through Changed, which sends ValueChanged a null for
 * text the IsNullOrWhiteSpace extension accepts and the text otherwise. Changed then requests a
 * rerender. The required marker comes from the bound member's Required attribute or IsRequired.
 * Unlike the sibling inputs, it captures no extra attributes.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Domain.Core;

namespace Fenrerix.Client.Shared;

public class SytenexInputTextArea : ComponentBase
{
    [Parameter][EditorRequired] public string Label { get; set; }
    [Parameter] public string Value { get; set; }
    [Parameter] public Expression<Func<string>> ValueExpression { get; set; }
    [Parameter] public EventCallback<string>? ValueChanged { get; set; }
    [Parameter] public bool IsReadOnly { get; set; }
    [Parameter] public bool IsRequired { get; set; }

    private bool _isRequired;
    private readonly string _id = $"_{Guid.NewGuid().ToString("N")}";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column align-items-stretch flex-grow-1");
        if (!string.IsNullOrEmpty(Label))
        {
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", _isRequired ? "form-label form-label-required" : "form-label");
            builder.AddAttribute(4, "for", _id);
            builder.AddContent(5, Label);
            builder.CloseElement();
        }
        // disabled, style, id, class and aria-required are not InputTextArea parameters, so they
        // go into its AdditionalAttributes and onto the textarea; the id matches the label's for
        // attribute.
        builder.OpenComponent<InputTextArea>(6);
        builder.AddComponentParameter(7, "disabled", IsReadOnly);
        builder.AddComponentParameter(8, "style", "min-height: 70px;");
        builder.AddComponentParameter(9, "id", _id);
        builder.AddComponentParameter(10, "Value", Value);
        builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, Changed));
        builder.AddComponentParameter(12, "class", "form-control flex-grow-1");
        builder.AddComponentParameter(13, "ValueExpression", ValueExpression);
        // DisplayName is the field name InputBase uses in its own parsing and validation messages.
        builder.AddComponentParameter(14, "DisplayName", Label);
        builder.AddComponentParameter(15, "aria-required", _isRequired ? "true" : "false");
        builder.CloseComponent();
        builder.AddMarkupContent(16, "\r\n    ");
        builder.OpenComponent<ValidationMessage<string>>(17);
        builder.AddComponentParameter(18, "For", ValueExpression);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private async Task Changed(string arg)
    {
        // When ValueChanged is null, the ?? supplies a completed task so the await still succeeds.
        await (ValueChanged?.InvokeAsync(arg.IsNullOrWhiteSpace() ? null : arg) ?? Task.CompletedTask);
        
        // Requests a rerender of this component only after the parent's ValueChanged handler has
        // completed.
        StateHasChanged();
    }
    
    protected override void OnParametersSet()
    {
        base.OnParametersSet();
        
        if (ValueExpression != null && ValueExpression.Body is MemberExpression me)
        {
            // Without a member-access ValueExpression, IsRequired is ignored and _isRequired keeps
            // its previous value.
            _isRequired = me.Member.GetCustomAttribute<RequiredAttribute>() != null || IsRequired;
        }
    }
}
