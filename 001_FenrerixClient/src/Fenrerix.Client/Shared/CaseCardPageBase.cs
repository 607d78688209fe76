/*
 * Renders nothing itself. When executed, it opens an EditModal in add-new mode for a newly
 * constructed case card model. Unless the dialog is cancelled, it then sends that model to the
 * case card CRUD API under the cascaded case file's id. It registers itself as the Handler of the
 * DelegateCommand passed as Command. The model type needs a parameterless constructor, and the
 * form type is only passed through to the modal.
 */
using System.Net.Http.Json;
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Services;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Shared;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Blazored.SessionStorage;
using Newtonsoft.Json;
using Serilog;

namespace Fenrerix.Client.Shared
{
    public class SytenexNewCaseCardCommand<TCaseCardModel, TForm> : ComponentBase, ICommand
        where TForm : IComponent
        where TCaseCardModel : CaseCardModel, new()
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
        }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private ICaseCardCrudApi<TCaseCardModel> CaseCardCrudApi { get; set; }

        [CascadingParameter]
        public CaseFileModel CaseFile { get; set; }
        
        public bool CanExecute()
        {
            return true;
        }

        [Parameter] public string DialogTitle { get; set; }

        [CascadingParameter] public IModalService ModalService { get; set; }

        [Parameter] public DelegateCommand Command { get; set; }

        protected override Task OnParametersSetAsync()
        {
            // This runs again on every parameter update, so a replacement DelegateCommand is also
            // pointed at this component; a null Command leaves nothing registered.
            if (Command != null)
            {
                Command.Handler = this;
            }

            return base.OnParametersSetAsync();
        }

        public async Task Execute()
        {
            var model = new TCaseCardModel();
            var options = new ModalOptions();
            var parameters = new ModalParameters();
            parameters.Add(nameof(EditModal<TCaseCardModel, TForm>.Model), model);
            parameters.Add(nameof(EditModal<TCaseCardModel, TForm>.Title), DialogTitle);
            parameters.Add(nameof(EditModal<TCaseCardModel, TForm>.EditMode), FormMode.AddNew);
            parameters.Add(nameof(EditModal<TCaseCardModel, TForm>.CaseFile), CaseFile);

            var modalResult = await ModalService.Show<EditModal<TCaseCardModel, TForm>>("", parameters, options).Result;
            if (modalResult.Cancelled)
                return;
            // The same model instance handed to the modal is posted, so whatever the modal changed
            // on it is what gets saved. CaseFile must have been cascaded, because its CaseFileId
            // is read here.
            await CaseCardCrudApi.AddAsync(CaseFile.CaseFileId, model);
            this.StateHasChanged();
        }
    }
}
