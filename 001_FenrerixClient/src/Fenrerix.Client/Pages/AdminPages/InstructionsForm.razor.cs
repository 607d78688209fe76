/*
 * Edit form for an instruction text tied to one value of enum T, placed inside an
 * InstructionsModal<T> that cascades itself down. On initialization it takes the modal's Model.
 * The body shows the enum value's display name read-only and a text area whose edits are written
 * to Model.Text.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Shared;
using Fenrerix.Domain.Core;
using Fenrerix.Models;

namespace Fenrerix.Client.Pages.AdminPages
{
    [Layout(typeof(AdminLayout))]
    public class InstructionsForm<T> : ComponentBase where T : struct, Enum
    {
        /// <summary>
        /// Supplied by the enclosing InstructionsModal&lt;T&gt;; the form reads only its Model.
        /// </summary>
        [CascadingParameter] public required InstructionsModal<T> EditModal { get; set; }

        private IInstructionModel<T> Model { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal-body d-flex flex-column gap-3");

            builder.OpenComponent<SytenexDisplayField>(2);
            builder.AddComponentParameter(3, "class", "");
            builder.AddComponentParameter(4, "Label", "Type");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(field =>
            {
                field.AddContent(6, EnumHelper.GetDisplayName<T>(Model.Enum));
            }));
            builder.CloseComponent();

            builder.OpenComponent<SytenexInputTextArea>(8);
            builder.AddComponentParameter(9, "Label", "Tekst");
            builder.AddComponentParameter(10, "Value", Model.Text);
            // Value, ValueChanged and ValueExpression together form a two-way binding.
            // ValueExpression identifies Model.Text as the field, so validation messages attach to
            // it.
            builder.AddComponentParameter(11, "ValueChanged",
                (EventCallback<string>?)EventCallback.Factory.Create<string>(this, value => Model.Text = value));
            builder.AddComponentParameter(12, "ValueExpression", (Expression<Func<string>>)(() => Model.Text));
            builder.CloseComponent();

            builder.CloseElement();
        }

        protected override Task OnInitializedAsync()
        {
            // Runs synchronously before the first render, so Model is set before BuildRenderTree
            // reads it.
            Model = EditModal.Model;
            return base.OnInitializedAsync();
        }
    }
}
