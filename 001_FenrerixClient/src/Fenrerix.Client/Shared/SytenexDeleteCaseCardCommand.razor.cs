/*
 * Runs the delete dialog for one case card. It renders nothing and serves as an ICommand handler
 * attached to a DelegateCommand. Execute loads the card through the injected CRUD API for the
 * cascading CaseFile and shows EditModal in delete mode with the texts, Delete callback and
 * disabling flags. After a non-cancelled result it passes the loaded card to ModifyAsync.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Fenrerix.Client.Commands;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Blazored.Modal;
using Blazored.Modal.Services;

namespace Fenrerix.Client.Shared
{
    public class SytenexDeleteCaseCardCommand<TCaseCardModel, TForm> : ComponentBase, ICommand
        where TCaseCardModel : CaseCardModel, new()
        where TForm : IComponent
    {
        /// <summary>
        /// Renders no markup; the component exists to receive parameters and cascading values and
        /// to act on commands.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
        }

        [CascadingParameter]
        public CaseFileModel CaseFile { get; set; }

        [Parameter, EditorRequired]
        public Guid? CaseCardId { get; set; }

        /// <summary>
        /// Always allows execution, so a command button bound to this handler is never disabled by
        /// the command.
        /// </summary>
        public bool CanExecute()
        {
            return true;
        }

        [Parameter]
        public string? DialogTitle { get; set; }

        [Parameter]
        public string? DeleteButtonText { get; set; }

        [Parameter]
        public string? DeleteWarningText { get; set; }

        [Parameter]
        public EventCallback<TCaseCardModel> Delete { get; set; }

        [Parameter]
        public bool DisableDelete { get; set; }

        [CascadingParameter]
        public IModalService ModalService { get; set; }

        [Parameter]
        public DelegateCommand? Command { get; set; }

        [Parameter]
        public IList<string> DisableDeleteReasons { get; set; }

        [Parameter]
        public bool DisableSubmit { get; set; }

        /// <summary>
        /// Reattaches the handler on every parameter update, so the DelegateCommand always points
        /// at this instance with its latest parameters.
        /// </summary>
        protected override Task OnParametersSetAsync()
        {
            if (Command != null)
            {
                Command.Handler = this;
            }

            return base.OnParametersSetAsync();
        }

        public async Task Execute()
        {
            // CaseCardId must be set: .Value on a null Guid? throws InvalidOperationException
            // before anything is shown.
            var card = await CaseCardCrudApi.GetAsync(CaseFile.CaseFileId, CaseCardId!.Value);

            var modalParameters = new ModalParameters();
            modalParameters.Add("Model", card);
            modalParameters.Add("Title", DialogTitle);
            modalParameters.Add("EditMode", FormMode.Delete);
            modalParameters.Add("CaseFile", CaseFile);
            modalParameters.Add("DeleteButtonText", DeleteButtonText);
            modalParameters.Add("DeleteWarningText", DeleteWarningText);
            // The Delete callback goes to the modal unchanged; this component never invokes it
            // itself.
            modalParameters.Add("Delete", Delete);
            modalParameters.Add("DisableDelete", DisableDelete);
            modalParameters.Add("DisableDeleteReasons", DisableDeleteReasons);
            modalParameters.Add("DisableSubmit", DisableSubmit);
            var resultModal = ModalService.Show<EditModal<TCaseCardModel, TForm>>("", modalParameters);

            // Waits for the dialog to close; a cancelled dialog returns without contacting the API
            // again.
            var result = await resultModal.Result;

            if (result.Cancelled)
            {
                return;
            }

            // The card sent here is the same instance passed to the modal as "Model".
            await CaseCardCrudApi.ModifyAsync(CaseFile.CaseFileId, card);
        }

        [Inject]
        private ICaseCardCrudApi<TCaseCardModel> CaseCardCrudApi { get; set; }
    }
}
