/*
 * Modal dialog that edits the text of one instruction model keyed by an enum type T. Each time
 * parameters arrive, it builds an EditContext over the model and keeps a copy of the current text.
 * The rendered EditForm hosts the input fields through a cascaded reference to this component. A
 * valid submit persists the model through the instructions service and closes with an Ok result
 * carrying it. Cancelling, or closing from the header, first writes the saved text back and then
 * closes with a Cancel result.
 */
namespace Fenrerix.Client.Pages.AdminPages
{
    using Blazored.Modal;
    using Blazored.Modal.Services;
    using Client.Services;
    using Client.Shared;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Models;
    using System.Threading.Tasks;

    [Layout(typeof(AdminLayout))]
    public class InstructionsModal<T> : ComponentBase where T : struct, Enum
    {
        [CascadingParameter] public BlazoredModalInstance ModalInstance { get; set; }
        [Parameter] public IInstructionModel<T> Model { get; set; }
        [Inject] private IInstructionsService InstructionsService { get; set; }

        public EditContext Context { get; set; }

        /// <summary>
        /// Snapshot of Model.Text taken in OnParametersSetAsync. CloseModalAsync writes it back
        /// because the form edits the shared model object in place.
        /// </summary>
        private string TextCopy { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SytenexModalBase>(0);
            builder.AddAttribute(1, "HeaderTitle", "Redigér");
            builder.AddAttribute(2, "HeaderTitleBold", "vejledningstekst");
            builder.AddAttribute(3, "Close", EventCallback.Factory.Create(this, CloseModalAsync));
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(modalContent =>
            {
                modalContent.OpenComponent<EditForm>(5);
                modalContent.AddAttribute(6, "EditContext", Context);
                modalContent.AddAttribute(7, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmitAsync));
                modalContent.AddAttribute(8, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    form.OpenComponent<DataAnnotationsValidator>(9);
                    form.CloseComponent();

                    // InstructionsForm<T> gets no parameters of its own. Instead, this component,
                    // with its public Model and Context, is cascaded to it.
                    form.OpenComponent<CascadingValue<InstructionsModal<T>>>(10);
                    form.AddAttribute(11, "Value", this);
                    form.AddAttribute(12, "ChildContent", (RenderFragment)(cascade =>
                    {
                        cascade.OpenComponent<InstructionsForm<T>>(13);
                        cascade.CloseComponent();
                    }));
                    form.CloseComponent();

                    form.OpenElement(14, "div");
                    form.AddAttribute(15, "class", "modal-footer");
                    form.AddMarkupContent(16, "<button type=\"submit\" class=\"btn btn-primary\">Gem</button>");
                    form.OpenElement(17, "button");
                    form.AddAttribute(18, "type", "button");
                    form.AddAttribute(19, "class", "btn btn-secondary");
                    form.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModalAsync));
                    form.AddContent(21, "Annuller");
                    form.CloseElement();
                    form.CloseElement();
                }));
                modalContent.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override Task OnParametersSetAsync()
        {
            // A fresh EditContext is built on every parameter set, so validation state from an
            // earlier model does not carry over.
            Context = new EditContext(Model);

            // When Model.Text is null, no copy is taken, and TextCopy keeps whatever it held
            // before (null on first open).
            if(Model.Text is not null)
            {

                TextCopy = Model.Text.ToString();
            }
            return base.OnParametersSetAsync();
        }
        private async Task CloseModalAsync()
        {
            // Restores the text from before editing, so the caller's object is unchanged after a
            // cancel. The Cancel result tells InstructionsPage not to reload.
            Model.Text = TextCopy;
            await ModalInstance.CloseAsync(ModalResult.Cancel());

        }
        private async Task HandleValidSubmitAsync(EditContext arg)
        {
            // Runs only after DataAnnotationsValidator passes. The Ok result is seen as not
            // cancelled by InstructionsPage, which then reloads its list.
            await  InstructionsService.ModifyAsync(Model);
            await ModalInstance.CloseAsync(ModalResult.Ok(Model));
        }
    }
}
