/*
 * Renders a form-bound checkbox with a label. Its checked state is the bound bool XORed with
 * Negated, and the label is marked required when the bound property carries [Required]. Changes go
 * through OnChange, which undoes the negation before updating the binding.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Fenrerix.Models.DataAnnotations;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components.Rendering;
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Client.Shared;

public partial class SytenexInputCheckbox : InputCheckbox
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        // AdditionalAttributes from InputCheckbox is spread onto the outer div, not onto the input
        // itself.
        __builder.AddMultipleAttributes(1, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<System.String, System.Object>>>(AdditionalAttributes));
        __builder.AddAttribute(2, "b-js2tnztoib");
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "form-check");
        __builder.AddAttribute(5, "b-js2tnztoib");
        __builder.OpenElement(6, "input");
        __builder.AddAttribute(7, "class", "form-check-input");
        __builder.AddAttribute(8, "type", "checkbox");
        // With Negated true and a bound value of false, the box shows as ticked.
        __builder.AddAttribute(9, "checked", !(Value == Negated));
        __builder.AddAttribute(10, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, OnChange));
        __builder.AddAttribute(11, "id", _id);
        __builder.AddAttribute(12, "b-js2tnztoib");
        __builder.CloseElement();
        __builder.AddMarkupContent(13, "\r\n        ");
        __builder.OpenElement(14, "label");
        // form-label-required is added only when OnParametersSet found [Required] on the bound
        // member.
        __builder.AddAttribute(15, "class", "form-check-label " + (_isRequired ? "form-label-required" : ""));
        __builder.AddAttribute(16, "for", _id);
        __builder.AddAttribute(17, "b-js2tnztoib");
        __builder.AddContent(18, Label);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
