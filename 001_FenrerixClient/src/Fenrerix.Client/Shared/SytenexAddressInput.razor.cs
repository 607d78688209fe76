/*
 * Wraps a text input in a labelled field with a search button that opens an address search modal.
 * The parent binds Value, ValueChanged and ValueExpression as it would for an input. Edits flow
 * through Changed to both callbacks. A successful search hands an AddressModel to AddressChosen.
 * OnParametersSet works out the required marker from the bound property, and BuildRenderTree reads
 * it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Fenrerix.Client.Shared.AddressSearch;
using Fenrerix.Models;

namespace Fenrerix.Client.Shared
{
    public class SytenexAddressInput : ComponentBase
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, and the underscore prefix means the
        /// id never starts with a digit. It links the label's "for" attribute to the inner input
        /// for this instance only.
        /// </summary>
        private readonly string _id = "_" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Set only in OnParametersSet and read by BuildRenderTree for the required label class and
        /// aria-required. It stays false until a member-access ValueExpression has been seen.
        /// </summary>
        private bool _isRequired;

        /// <summary>
        /// Sequence numbers are constants tied to each position in the tree, so a render that skips
        /// the label block keeps the same numbers for everything after it and diffing still matches
        /// frames.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "d-flex flex-column");
            __builder.AddMultipleAttributes(2, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(ExtraAttributes));
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "d-flex flex-shrink-0 align-items-end justify-content-between");
            // The label and its required styling are left out entirely when Label is null or
            // empty. The input still gets Label as its DisplayName.
            if (!string.IsNullOrEmpty(Label))
            {
                __builder.OpenElement(5, "label");
                __builder.AddAttribute(6, "class", _isRequired ? "form-label form-label-required address-label" : "form-label address-label");
                __builder.AddAttribute(7, "for", _id);
                __builder.AddContent(8, Label);
                __builder.CloseElement();
            }

            __builder.OpenElement(9, "div");
            __builder.OpenElement(10, "button");
            // Read-only mode disables both the search button and the text input.
            __builder.AddAttribute(11, "disabled", IsReadOnly);
            __builder.AddAttribute(12, "class", "btn btn-primary mb-1 btn-sm");
            __builder.AddAttribute(13, "type", "button");
            __builder.AddAttribute(14, "id", "button-addon");
            // A click runs the same AddressSearch flow that OpenModalAsDefault runs during
            // initialization.
            __builder.AddAttribute(15, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, AddressSearch));
            __builder.AddMarkupContent(16, "<i class=\"fa fa-magnifying-glass\"></i> Fremsøg");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(17, "\r\n\r\n    ");
            __builder.OpenComponent<Fenrerix.Client.Shared.CustomInputText>(18);
            __builder.AddComponentParameter(19, "disabled", IsReadOnly);
            __builder.AddComponentParameter(20, "id", _id);
            __builder.AddComponentParameter(21, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(Value));
            // Edits are routed through Changed rather than straight to ValueChanged, so the extra
            // callback fires too.
            __builder.AddComponentParameter(22, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.String>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, Changed)));
            __builder.AddComponentParameter(23, "class", "form-control");
            // The inner input and the ValidationMessage below receive the same expression, so both
            // address the same field in the surrounding EditContext.
            __builder.AddComponentParameter(24, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.String>>>(ValueExpression));
            __builder.AddComponentParameter(25, "DisplayName", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(Label));
            __builder.AddComponentParameter(26, "aria-required", (_isRequired ? "true" : "false"));
            __builder.AddComponentParameter(27, "aria-describedby", "button-addon");
            // Stores the rendered input so AddressSearch can focus it. The reference exists only
            // after the first render.
            __builder.AddComponentReferenceCapture(28, (__value) => {
                InputField = (CustomInputText)__value;
            });
            __builder.CloseComponent();
            __builder.AddMarkupContent(29, "\r\n\r\n    ");
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<System.String>>(30);
            __builder.AddComponentParameter(31, "For", ValueExpression);
            __builder.CloseComponent();
            __builder.CloseElement();
        }

        /// <summary>
        /// The label for the input field (optional)
        /// </summary>
        [Parameter]
        [EditorRequired]
        public string? Label { get; set; }
        /// <summary>
        /// The current text shown in the input. The component does not update it itself; new values
        /// reach the parent through ValueChanged.
        /// </summary>
        [Parameter]
        public string? Value { get; set; }

        /// <summary>
        /// Reference to value as a lambda expression. Required for validation.<br/>
        /// Example: ValueExpression="@(() => Person.FirstName)"
        /// </summary>
        [Parameter]
        public Expression<Func<string>>? ValueExpression { get; set; }

        /// <summary>
        /// Nullable, so Changed falls back to a completed task when no binding callback is
        /// supplied.
        /// </summary>
        [Parameter]
        public EventCallback<string>? ValueChanged { get; set; }

        /// <summary>
        /// Receives the AddressModel after the search modal closes without being cancelled. A
        /// cancelled search never raises it.
        /// </summary>
        [Parameter]
        public EventCallback<AddressModel> AddressChosen { get; set; }

        /// <summary>
        /// Raised after ValueChanged with the same string, for side effects beyond the two-way
        /// binding.
        /// </summary>
        [Parameter]
        public EventCallback<string> ExtraValueChangedCallback { get; set; }

        /// <summary>
        /// Whether the field is required. Used for overriding the IsRequired attribute only when marking fields as required in the UI
        /// </summary>
        [Parameter]
        public bool IsRequired { get; set; }

        /// <summary>
        /// The binding callback is awaited before the extra callback, so the parent's value is
        /// updated by the time ExtraValueChangedCallback runs.
        /// </summary>
        private async Task Changed(string arg)
        {
            await (ValueChanged?.InvokeAsync(arg) ?? Task.CompletedTask);
            await ExtraValueChangedCallback.InvokeAsync(arg);
        }

        [Parameter]
        public AddressModel? Model { get; set; }

        /// <summary>
        /// Null until the reference capture in BuildRenderTree has run.
        /// </summary>
        private InputText InputField { get; set; }

        [Inject]
        public IModalService ModalService { get; set; } = null!;

        /// <summary>
        /// Unmatched attributes given to the component are spread onto the outer div, not onto the
        /// input.
        /// </summary>
        [Parameter(CaptureUnmatchedValues = true)]
        public IReadOnlyDictionary<string, object>? ExtraAttributes { get; set; }

        [Parameter]
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// When true, the search modal opens as soon as the component initializes.
        /// </summary>
        [Parameter]
        public bool OpenModalAsDefault { get; set; }

        /// <summary>
        /// Awaiting the search keeps initialization pending until the modal closes. ComponentBase
        /// still renders once the awaited task is incomplete, so the field is visible behind the
        /// modal.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            if (OpenModalAsDefault)
            {
                await AddressSearch();
            }

            await base.OnInitializedAsync();
        }

        protected override void OnParametersSet()
        {
            //do default stuff first
            base.OnParametersSet();

            // For example, ValueExpression = () => Person.FirstName with [Required] on FirstName
            // gives a body that is a MemberExpression, so _isRequired becomes true. IsRequired
            // only takes effect inside this branch; with no member expression it is ignored and
            // the previous value stays.
            if (ValueExpression != null)
            {
                //decompose the member expression to get the property info
                if (ValueExpression.Body is MemberExpression field)
                {
                    //check if the property is required
                    _isRequired = field.Member.GetCustomAttribute<RequiredAttribute>() != null || IsRequired;
                }
            }
        }

        /// <summary>
        /// Seeds a fresh AddressModel with the current Address from Model, or null when Model is
        /// null. It shows AddressSearchModal with that instance and waits for it to close. On a
        /// non-cancelled result it focuses the input and passes the same instance to AddressChosen.
        /// </summary>
        private async Task AddressSearch()
        {
            // A new instance is used so the modal never works directly on the parent's Model
            // object.
            var model = new AddressModel
            {
                Address = Model?.Address
            };

            var modalParameters = new ModalParameters();
            modalParameters.Add("Model", model);
            modalParameters.Add("Title", "Adressesøgning");
            var resultModal = ModalService.Show<AddressSearchModal>("", modalParameters);


            // Awaits until the modal is closed or cancelled.
            var result = await resultModal.Result;

            if (result.Cancelled)
            {
                return;
            }

            // Element is null until the inner input has rendered its element, so focusing is
            // skipped in that case.
            if (InputField.Element != null)
            {
                await InputField.Element.Value.FocusAsync();
            }

            // This is the same object handed to the modal under "Model", not the parent's Model.
            await AddressChosen.InvokeAsync(model);
        }
    }
}
