/*
 * Parameters and change handling for the display checkbox; OnChange maps the raw checked state
 * back through Negated before reporting it to ValueChanged.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Web;

namespace Fenrerix.Client.Shared
{
    public partial class SytenexDisplayCheckbox
    {
        [Parameter]
        [EditorRequired]
        public string Label { get; set; }

        [Parameter]
        public bool Value { get; set; }

        [Parameter]
        public EventCallback<bool>? ValueChanged { get; set; }

        [Parameter]
        public bool Negated { get; set; }
        
        [Parameter]
        public Expression<Func<bool>> ValueExpression { get; set; }

        /// <summary>
        /// The id is an underscore followed by 32 hex digits, fixed for the life of the instance.
        /// </summary>
        private readonly string _id = $"_{Guid.NewGuid().ToString("N")}";
        
        [Parameter(CaptureUnmatchedValues = true)]
        public IDictionary<string, object> ExtraAttributes { get; set; }

        private async Task OnChange(ChangeEventArgs arg)
        {
            // A change value that is not a bool counts as unchecked. The result is XORed with
            // Negated again, so with Negated true a tick reports false. ValueChanged is called
            // only when it was supplied.
            var value = arg.Value as bool? ?? false;
            if (ValueChanged != null) await ValueChanged.Value.InvokeAsync(!(value == Negated));
        }
    }
}
