/*
 * Runs the edit dialog for one case card. It renders nothing and attaches itself as the handler of
 * an optional DelegateCommand. Execute loads the card by the cascading CaseFile's id and
 * CaseCardId and shows EditModal in modify mode. If the dialog is not cancelled, it saves the same
 * card instance through ModifyAsync.
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Services;
using System.Threading.Tasks;
using Fenrerix.Client.Commands;
using Fenrerix.Models;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Transactions;
using Fenrerix.Models.CaseCards;
using Serilog;
using Blazored.Modal.Services;
using Blazored.Modal;

namespace Fenrerix.Client.Shared
{
    public class SytenexEditCaseCardCommand<TCaseCardModel, TForm> : ComponentBase, ICommand
        where TCaseCardModel : CaseCardModel, new()
        where TForm : IComponent

    {
        /// <summary>
        /// Renders no markup; this component exists only to carry parameters and handle the
        /// command.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {

        }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private ICaseFileService CaseFileService { get; set; }

        [CascadingParameter]
        public CaseFileModel CaseFile { get; set; }

        [Parameter, EditorRequired]
        public Guid? CaseCardId { get; set; }

        /// <summary>
        /// Always returns true, so command buttons bound to this handler stay enabled unless
        /// disabled by other means.
        /// </summary>
        public bool CanExecute()
        {
            return true;
        }

        [Parameter]
        public string? DialogTitle { get; set; }

        [CascadingParameter]
        public IModalService ModalService { get; set; }

        [Inject]
        private ICaseCardCrudApi<TCaseCardModel> CaseCardCrudApi { get; set; }
        
        [Parameter]
        public DelegateCommand? Command { get; set; }

        /// <summary>
        /// Runs on every parameter update so the DelegateCommand always calls this instance with
        /// its current parameters.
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
            // CaseCardId has to be set; reading .Value on a null Guid? throws before the modal
            // opens.
            var card = await CaseCardCrudApi.GetAsync(CaseFile.CaseFileId, CaseCardId!.Value);

            var modalParameters = new ModalParameters();
            modalParameters.Add("Model", card);
            modalParameters.Add("Title", DialogTitle);
            modalParameters.Add("EditMode", FormMode.Modify);
            modalParameters.Add("CaseFile", CaseFile);
            // The card goes to the modal as "Model". The modal's result is only checked for
            // cancellation, and the card itself is what gets saved.
            var resultModal = ModalService.Show<EditModal<TCaseCardModel, TForm>>("", modalParameters);

            var result = await resultModal.Result;

            if (result.Cancelled)
            {
                return;
            }

            // Only reached after a non-cancelled dialog.
            await CaseCardCrudApi.ModifyAsync(CaseFile.CaseFileId, card);

        }
    }
}
