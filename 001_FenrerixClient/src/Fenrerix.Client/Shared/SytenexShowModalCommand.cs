/*
 * Renders nothing. When executed through ICommand, it opens a modal of type TModal with the
 * supplied parameters, and if the modal is not cancelled it passes the modal's result data to
 * OnModalOk.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Commands;

namespace Fenrerix.Client.Shared
{
    public class SytenexShowModalCommand<TModal> : ComponentBase, ICommand
        where TModal: IComponent
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
        }

        [CascadingParameter] public IModalService ModalService { get; set; }

        public bool CanExecute()
        {
            return true;
        }

        [Parameter]
        public string Text { get; set; } = "";

        [Parameter]
        public IDictionary<string, object> ModalParameters { get; set; } = new Dictionary<string, object>();

        [Parameter]
        public EventCallback<object>? OnModalOk { get; set; } = null;
        
        /// <summary>
        /// This is implemented explicitly, so it is reachable only through an ICommand reference
        /// and not on the component type itself.
        /// </summary>
        async Task ICommand.Execute()
        {
            var options = new ModalOptions();

            var parameters = new ModalParameters();
            // Entries are copied one by one into the ModalParameters object the modal service
            // takes, and the keys are passed on unchanged as parameter names.
            foreach (var parameter in ModalParameters)
            {
                parameters.Add(parameter.Key, parameter.Value);
            }

            var modalResult = await ModalService.Show<TModal>("", parameters, options).Result;
            if (modalResult.Cancelled)
            {
                return;
            }

            if (OnModalOk.HasValue)
            {
                await OnModalOk.Value.InvokeAsync(modalResult.Data);
            }
        }
    }
}
