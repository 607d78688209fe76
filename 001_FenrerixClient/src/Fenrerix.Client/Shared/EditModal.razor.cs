/*
 * Shows an edit form for a TModel inside a modal, with TForm rendered as the form body.
 * BuildRenderTree wraps an EditForm bound to Context in a modal shell, and OnInitializedAsync
 * creates that Context from Model before the first render. The private Build methods fill in the
 * form body, the footer buttons and the optional delete panel as nested render fragments. TForm
 * receives Model, EditMode and CaseFile through DynamicComponent, and this instance through a
 * cascading value. Submit, cancel and delete each end by closing ModalInstance with an Ok or
 * Cancel result.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Fenrerix.Client.Shared
{
    public class EditModal<TModel, TForm> : ComponentBase
    {
        /// <summary>
        /// Tested with HasFlag: Delete adds the delete panel and Step changes the submit label.
        /// </summary>
        [Parameter] public FormMode EditMode { get; set; }

        /// <summary>
        /// Created once in OnInitializedAsync from the Model present then, and shared by the
        /// EditForm and UpdateModal.
        /// </summary>
        public EditContext Context { get; set; }

        [Parameter] public TModel Model { get; set; }

        [Parameter] public string Title { get; set; }

        [Parameter] public string DeleteWarningText { get; set; }

        [Parameter] public string DeleteButtonText { get; set; }

        /// <summary>
        /// An unset parameter stays null, and OnDeleteClickedAsync invokes the callback only when a
        /// value was given.
        /// </summary>
        [Parameter] public EventCallback<TModel>? Delete { get; set; }

        [Parameter] public bool DisableDelete { get; set; }

        [Parameter] public bool DisableSubmit { get; set; }

        // Set this attribute to give the modal access to the instance of itself that contains the modal logic.
        [CascadingParameter] public BlazoredModalInstance ModalInstance { get; set; }

        [Parameter]
        public Fenrerix.Models.CaseFileModel? CaseFile { get; set; }

        [Parameter] public IList<string>? DisableDeleteReasons { get; set; }

        /// <summary>
        /// This is not a parameter, so it is set through the instance and rendered in the footer;
        /// call RefreshState afterwards to show the change.
        /// </summary>
        public string? FooterText { get; set; }

        public EventCallback ShowPreview { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // No modal shell or form is rendered until a Model is supplied.
            if (Model is null)
            {
                return;
            }

            builder.OpenComponent<SytenexModalBase>(0);
            builder.AddComponentParameter(1, "HeaderTitle", "");
            builder.AddComponentParameter(2, "HeaderTitleBold", Title);
            // Sequence numbers here and in the Build methods are fixed per source position, which
            // lets the diff match frames between renders.
            builder.AddComponentParameter(3, "Close", EventCallback.Factory.Create(this, CloseModalAsync));
            builder.AddComponentParameter(4, "IsExtraLarge", true);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildModalContent);
            builder.CloseComponent();
        }

        private void BuildModalContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<EditForm>(6);
            builder.AddComponentParameter(7, "EditContext", Context);
            // Runs only when the DataAnnotationsValidator finds no errors in Context.
            builder.AddComponentParameter(8, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmitAsync));
            // The EditContext argument is ignored, and the body is built from this component's own
            // Context.
            builder.AddAttribute(9, "ChildContent", (RenderFragment<EditContext>)(_ => BuildFormContent));
            builder.CloseComponent();

            if (EditMode.HasFlag(FormMode.Delete))
            {
                builder.OpenComponent<SytenexConfirmDeletePanel>(48);
                builder.AddComponentParameter(49, "class", "modal-footer");
                builder.AddComponentParameter(50, "ButtonText", DeleteButtonText);
                builder.AddComponentParameter(51, "WarningText", DeleteWarningText);
                builder.AddComponentParameter(52, "Clicked", EventCallback.Factory.Create(this, OnDeleteClickedAsync));
                builder.AddComponentParameter(53, "DisableDelete", DisableDelete);
                builder.AddComponentParameter(54, "DisableDeleteReasons", DisableDeleteReasons);
                builder.CloseComponent();
            }
        }

        private void BuildFormContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataAnnotationsValidator>(10);
            builder.CloseComponent();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "modal-body d-flex flex-column gap-3");
            // Cascades this instance to the form body, so TForm and its children can reach
            // UpdateModal, RefreshState, FooterText and ShowPreview.
            builder.OpenComponent<CascadingValue<EditModal<TModel, TForm>>>(15);
            builder.AddComponentParameter(16, "Value", this);
            builder.AddComponentParameter(17, "ChildContent", (RenderFragment)BuildFormComponent);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "modal-footer d-flex flex-nowrap");

            if (!string.IsNullOrEmpty(FooterText))
            {
                builder.OpenElement(25, "i");
                builder.AddAttribute(26, "class", "me-3");
                // The MarkupString cast inserts FooterText as HTML rather than as encoded text.
                builder.AddContent(28, (MarkupString)FooterText);
                builder.CloseElement();
            }

            // The preview button appears only when a handler has been assigned to ShowPreview.
            if (ShowPreview.HasDelegate)
            {
                builder.OpenElement(29, "button");
                builder.AddAttribute(30, "type", "button");
                builder.AddAttribute(31, "class", "btn btn-secondary");
                builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowPreview));
                builder.AddContent(34, "Vis brev");
                builder.CloseElement();
            }

            builder.OpenElement(35, "button");
            builder.AddAttribute(36, "type", "submit");
            // When the value is false, Blazor leaves out the disabled attribute entirely, so the
            // button stays enabled.
            builder.AddAttribute(37, "disabled", DisableSubmit);
            builder.AddAttribute(38, "class", "btn btn-primary");
            builder.AddContent(40, EditMode.HasFlag(FormMode.Step) ? "Næste" : "Gem");
            builder.CloseElement();

            builder.OpenElement(42, "button");
            builder.AddAttribute(43, "type", "button");
            builder.AddAttribute(44, "class", "btn btn-secondary");
            builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModalAsync));
            builder.AddContent(47, "Annuller");
            builder.CloseElement();

            builder.CloseElement();
        }

        private void BuildFormComponent(RenderTreeBuilder builder)
        {
            // DynamicComponent passes each dictionary entry as a parameter, so TForm must declare
            // Model, EditMode and CaseFile or rendering throws.
            builder.OpenComponent<DynamicComponent>(18);
            builder.AddComponentParameter(19, "Type", typeof(TForm));
            builder.AddComponentParameter(20, "Parameters", new Dictionary<string, object?>
            {
                { "Model", Model },
                { "EditMode", EditMode },
                { "CaseFile", CaseFile }
            });
            builder.CloseComponent();
        }

        private async Task CloseModalAsync()
        {
            await ModalInstance.CloseAsync(ModalResult.Cancel());
        }

        private async Task HandleValidSubmitAsync(EditContext arg)
        {
            // The Ok payload is the same Model instance the form edited.
            await ModalInstance.CloseAsync(ModalResult.Ok(Model!));
        }

        private async Task OnDeleteClickedAsync()
        {
            if (Delete is not null)
            {
                // The delete callback is awaited first, and the modal then closes with Cancel
                // rather than Ok.
                await Delete.Value.InvokeAsync(Model);
            }

            await CloseModalAsync();
        }

        /// <summary>
        /// Instructs the <see cref="EditContext"/> notify all subscribers that the given fields have changed in the model.
        /// Call this after altering the model in the modal in order to get the validation summary and validation messages updated accordingly.
        /// </summary>
        /// <param name="fields">String array of field names to notify has changed.</param>
        public void UpdateModal(string[] fields)
        {
            foreach (string field in fields)
            {
                // Field builds a FieldIdentifier on Context's model, and notifying it makes the
                // validator re-check that field.
                Context.NotifyFieldChanged(Context.Field(field));
            }
        }

        protected override Task OnInitializedAsync()
        {
            Context = new EditContext(Model!);
            return base.OnInitializedAsync();
        }

        public void RefreshState()
        {
            // Requests a re-render after FooterText or ShowPreview change, since setting them does
            // not trigger one.
            StateHasChanged();
        }
    }
}
