/*
 * Parameters and handlers for the form checkbox. OnParametersSet reads the bound member's
 * attributes, and OnChange reports each change to the binding and then to an optional extra
 * callback.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Fenrerix.Models.DataAnnotations;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.AspNetCore.Components.Rendering;
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Client.Shared
{
    public partial class SytenexInputCheckbox
    {
        [Parameter]
        [EditorRequired]
        public string Label { get; set; } = default!;
        
        [Parameter]
        public bool Negated { get; set; }
        [Parameter]
        public EventCallback<bool?> ExtraValueChangedCallback { get; set; }
        
        private readonly string _id = $"_{Guid.NewGuid().ToString("N")}";

        private bool _isRequired;

        protected override void OnParametersSet()
        {
            base.OnParametersSet();
            if (ValueExpression is not null && ValueExpression.Body is MemberExpression { Member: var member })
            {
                // Only RequiredAttribute is checked here, so a member marked only with
                // RequiredEnum gets no required marker.
                _isRequired = member.GetCustomAttribute<RequiredAttribute>() is not null;
            }
        }

        private async Task OnChange(ChangeEventArgs arg)
        {
            // A non-bool change value counts as unchecked. Example with Negated true: ticking
            // gives value true, ValueChanged receives false, and then ExtraValueChangedCallback
            // receives the raw true.
            var value = arg.Value as bool? ?? false;
            await ValueChanged.InvokeAsync(!(value == Negated));
            await ExtraValueChangedCallback.InvokeAsync(value);
        }
    }
}
