/*
 * Renders one damaged-object entry of the wizard as a collapsible Bootstrap accordion card bound
 * to a DamagedObjectCaseCardModel. OnInitializedAsync loads the damage types allowed for the given
 * LossEventType, and BuildRenderTree renders nothing until that list exists. Once it exists, the
 * card shows a damage-type picker limited to that list, title and description inputs, and an
 * attachment upload bound to the same model. It can also show a remove panel and, under the last
 * entry, an add button. Choosing a damage type can rewrite the title through UpdateTitle. Adding
 * and removing are left to the parent through callbacks, and adding first validates the parent's
 * EditContext.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Fenrerix.Client.CaseCards;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared.Attachments;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.Shared.Wizard
{
    /// <summary>
    /// One instance per damaged object; the parent supplies Index, Count, IsFirst and IsLast so
    /// each card knows its position in the list.
    /// </summary>
    public class SytenexWizardDamagedObjectCaseCardForm : CaseCardForm<DamagedObjectCaseCardModel>
    {
        /// <summary>
        /// Null means "not loaded yet", and BuildRenderTree relies on that to render nothing; once
        /// loaded, its Contains method becomes the picker's filter.
        /// </summary>
        private IList<DamageType>? _relevantDamageTypes = null;
        /// <summary>
        /// Per-instance DOM id; the collapse panel reuses it with a "child" suffix so several cards
        /// on one page each toggle only their own body.
        /// </summary>
        private string _id = "";
        #region Injects
        /// <summary>
        /// Injected LossEventTypeDamagetypeService
        /// </summary>
        [Inject]
        private ILossEventTypeDamageTypeService _lossEventTypeDamageTypeService { get; set; } = default!;
        [Inject]
        private ICaseFileService _caseFileService { get; set; } = default!;
        #endregion
        #region Parameters
        /// <summary>
        /// LossEventType
        /// </summary>
        [Parameter, EditorRequired]
        public LossEventType? LossEventType { get; set; }

        /// <summary>
        /// UserId
        /// </summary>
        [Parameter, EditorRequired]
        public Guid UserId { get; set; } = default!;

        /// <summary>
        /// Indicates if the damaged object is the first in the list.
        /// </summary>
        [Parameter]
        public bool IsFirst { get; set; } = false;

        /// <summary>
        /// Indicates if the damaged object is the last in the list.
        /// </summary>
        [Parameter]
        public bool IsLast { get; set; } = false;

        /// <summary>
        /// Tæller for hvor mange skader der er blevet tilføjet
        /// </summary>
        [Parameter]
        public int Count { get; set; }

        /// <summary>
        /// Index på den skade formen befinder sig i.
        /// </summary>
        [Parameter]
        public int Index { get; set; }
        /// <summary>
        /// EvenCallback.
        /// </summary>
        [Parameter]
        public EventCallback AddDamagedObject { get; set; }

        /// <summary>
        /// EvenCallback.
        /// </summary>
        [Parameter]
        public EventCallback RemoveDamagedObject { get; set; }

        /// <summary>
        /// EditContext.
        /// </summary>
        [Parameter]
        public EditContext EditContext { get; set; } = null!;

        #endregion

        #region Methods

        /// <summary>
        /// Method to handle the AddDamage button
        /// </summary>
        /// <returns></returns>
        private Task AddDamagedObjectMethod()
        {
            // The EditContext comes from the parent, so any invalid field it tracks, not only
            // those on this card, blocks the add callback.
            if (Validate())
                AddDamagedObject.InvokeAsync();

            return Task.CompletedTask;
        }
        #endregion
        /// <inheritdoc />
        protected override async Task OnInitializedAsync()
        {
            // The "N" format gives 32 hex digits with no hyphens and may begin with a digit, so
            // the letter prefix keeps "#" + _id usable as the CSS selector in data-bs-target.
            _id = "_Skade" + Guid.NewGuid().ToString("N");

            // If LossEventType is null the list stays null, and this card never renders any
            // content.
            if (LossEventType != null) {

                var damageTypes = await _lossEventTypeDamageTypeService.GetLossEventTypeDamageTypes(LossEventType!.Value, true);
                _relevantDamageTypes = damageTypes;
            }

            // The base runs after the list is set, so the render that follows this method
            // completing sees the loaded damage types.
            await base.OnInitializedAsync();
        }

        /// <summary>
        /// Validate the form.
        /// </summary>
        /// <returns></returns>
        private bool Validate()
        {
            // EditContext.Validate runs every registered validator and returns true only when no
            // validation messages remain.
            return EditContext.Validate();
        }

        private void UpdateTitle()
        {
            // The title follows the damage type while adding, or when an existing title is blank.
            // For example, in edit mode a title "Tag" is kept, but a title "" becomes the new
            // type's display name; in AddNew mode every type change overwrites the title,
            // including one the user typed.
            if (EditMode == FormMode.AddNew || (Model != null && Model.Title.IsNullOrWhiteSpace()))
            {
                if (Model != null)
                    Model.Title = Model.DamageType.GetDisplayName();
            }
        }

        /// <summary>
        /// Renders the damaged object as an accordion with its fields, attachments and buttons.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // ComponentBase renders once when the awaited service call first yields; this guard
            // makes that render empty, and the card appears on the re-render after loading.
            if (_relevantDamageTypes == null)
                return;

            // Sequence numbers are fixed literals because Blazor's diff matches elements by them;
            // reusing or renumbering them can make updates hit the wrong element.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "accordion mx-3 mt-3 mb-0");
            builder.AddAttribute(2, "id", _id);
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "accordion-item");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "accordion-header");
            builder.AddAttribute(7, "aria-label", _id);
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "class", "accordion-button p-2");
            builder.AddAttribute(10, "type", "button");
            builder.AddAttribute(11, "data-bs-toggle", "collapse");
            builder.AddAttribute(12, "data-bs-target", "#" + _id + "child");
            builder.AddAttribute(13, "aria-expanded", "true");
            builder.AddAttribute(14, "aria-controls", _id + "child");
            builder.OpenElement(15, "h5");
            builder.AddAttribute(16, "class", "mb-0");
            builder.AddContent(17, "Skade ");
            // Index is zero-based but shown one-based: Index 0 renders "Skade 1".
            builder.AddContent(18, Index + 1);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "id", _id + "child");
            // "show" starts the body expanded, and data-bs-parent scopes Bootstrap's collapse
            // behaviour to this card's own accordion wrapper.
            builder.AddAttribute(21, "class", "accordion-collapse collapse show");
            builder.AddAttribute(22, "aria-labelledby", _id);
            builder.AddAttribute(23, "data-bs-parent", "#" + _id);
            builder.AddMarkupContent(24, "<div class=\"accordion-body p-0\"></div>");
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "d-flex flex-column gap-2 px-3 pb-0 pt-0");
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "modal-body d-flex flex-column gap-3 pb-0");
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "row");

            builder.OpenComponent<SytenexInputEnum<DamageType>>(31);
            builder.AddComponentParameter(32, "class", "col-6");
            builder.AddComponentParameter(33, "Label", "Hvad er skaderamt?");
            // Passing the list's Contains as a predicate means the dropdown lists only damage
            // types the service returned for this loss event type.
            builder.AddComponentParameter(34, "DisplayIf", (Func<DamageType, bool>)_relevantDamageTypes.Contains);
            builder.AddComponentParameter(35, "Placeholder", "Vælg skadetype");
            builder.AddComponentParameter(36, "Value", Model.DamageType);
            // The model is updated before UpdateTitle so the title is derived from the newly
            // chosen type, not the previous one.
            builder.AddComponentParameter(37, "ValueChanged", EventCallback.Factory.Create<DamageType>(this, value =>
            {
                Model.DamageType = value;
                UpdateTitle();
            }));
            // ValueExpression lets the input identify the Model.DamageType field in the cascaded
            // EditContext, so its validation messages attach to this field.
            builder.AddComponentParameter(38, "ValueExpression", (Expression<Func<DamageType>>)(() => Model.DamageType));
            builder.CloseComponent();

            builder.OpenComponent<SytenexInputText>(39);
            builder.AddComponentParameter(40, "class", "col-6");
            builder.AddComponentParameter(41, "Label", "Titel");
            builder.AddComponentParameter(42, "Value", Model.Title);
            builder.AddComponentParameter(43, "ValueChanged", (EventCallback<string>?)EventCallback.Factory.Create<string>(this, value => Model.Title = value));
            builder.AddComponentParameter(44, "ValueExpression", (Expression<Func<string>>)(() => Model.Title));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<SytenexInputTextArea>(45);
            builder.AddComponentParameter(46, "Label", "Kort beskrivelse af skade");
            builder.AddComponentParameter(47, "Value", Model.Description);
            builder.AddComponentParameter(48, "ValueChanged", (EventCallback<string>?)EventCallback.Factory.Create<string>(this, value => Model.Description = value));
            builder.AddComponentParameter(49, "ValueExpression", (Expression<Func<string>>)(() => Model.Description));
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(50, "<input type=\"submit\" id=\"submit-form\" class=\"d-none\" aria-hidden=\"true\" aria-label=\"skjult knap\">");

            // The upload child receives the same model as a CaseCardModel and fetches attachments
            // by that card's id.
            builder.OpenComponent<SytenexWizardDamagedObjectUpload>(51);
            builder.AddComponentParameter(52, "CaseCard", (CaseCardModel)Model);
            builder.AddComponentParameter(53, "UserId", UserId);
            // Keying on the model object keeps each upload instance, with its fetched attachment
            // list, tied to its own damaged object when entries are removed or reordered.
            builder.SetKey(Model);
            builder.CloseComponent();

            // The remove panel is hidden only for a first card while fewer than two damages exist:
            // IsFirst with Count 1 hides it, IsFirst with Count 2 shows it, and any card that is
            // not first shows it.
            if (!IsFirst || Count >= 2)
            {
                builder.OpenComponent<SytenexConfirmDeletePanel>(54);
                builder.AddComponentParameter(55, "class", "modal-footer");
                builder.AddComponentParameter(56, "ButtonText", "Fjern skade");
                builder.AddComponentParameter(57, "WarningText", "Er du sikker på, du vil fjerne skaden?");
                // The confirm panel's Clicked wraps the parent's RemoveDamagedObject, so the
                // parent removes this entry after the user confirms.
                builder.AddComponentParameter(58, "Clicked", EventCallback.Factory.Create(this, RemoveDamagedObject));
                builder.AddComponentParameter(59, "FinalButtonText", "Fjern");
                builder.CloseComponent();
            }
            // These four closes end the inner flex container, the layout div, the collapse panel
            // and the accordion item, in that order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Only the last card gets the add button, so the list shows a single "Tilføj ny skade"
            // action below all entries.
            if (IsLast)
            {
                builder.OpenElement(60, "div");
                builder.AddAttribute(61, "class", "d-flex justify-content-center mt-3");
                builder.OpenElement(62, "button");
                builder.AddAttribute(63, "class", "btn btn-outline-primary px-4");
                // The click goes through AddDamagedObjectMethod rather than straight to the
                // parent, so validation runs before a new entry is requested.
                builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddDamagedObjectMethod));
                builder.AddMarkupContent(65, "<i class=\"fa-regular fa-plus\"></i> Tilføj ny skade");
                builder.CloseElement();
                builder.CloseElement();
            }
        }
    }
}
