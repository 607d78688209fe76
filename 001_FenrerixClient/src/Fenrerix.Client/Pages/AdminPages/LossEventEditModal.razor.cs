/*
 * Blazor modal that creates, edits or deletes a loss event through the injected loss event
 * service, then reports back to its parent through OnClose. On initialization it loads the loss
 * event types the user may manage and, only in Modify mode, asks the service whether the event can
 * still be deleted. A successful submit or delete invokes OnClose with true, while closing invokes
 * it with false, so the parent can tell whether data changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Services;
using Fenrerix.Domain.Core;
using Fenrerix.Models;

namespace Fenrerix.Client.Pages.AdminPages
{
    [Layout(typeof(AdminLayout))]
    public partial class LossEventEditModal : ComponentBase
    {
        [Inject] ILossEventService _lossEventService { get;set; }

        [Parameter]
        public LossEventModel LossEvent { get; set; }

        [Parameter]
        public ModalAction ModalAction { get; set; }

        private string WarningText = "Hvis du sletter hændelsen, kan der ikke længere anmeldes sager på den.";
        private string DisabledText = "Hændelsen kan ikke slettes, da den er associeret en eller flere sager. Associér først de sager med en anden hændelse.";

        private bool DeleteDisabled { get; set; }

        private IList<LossEventType> _authorizedLossEventTypes = new List<LossEventType>();

        /// <summary>
        /// Only Create and Modify have labels; any other ModalAction throws when this property is
        /// read.
        /// </summary>
        private string ModalActionName => ModalAction switch
        {
            ModalAction.Create => "Ny",
            ModalAction.Modify => "Redigér",
            _ => throw new ArgumentOutOfRangeException()
        };

        [Parameter]
        public EventCallback<bool> OnClose { get; set; }

        protected override async Task OnInitializedAsync()
        {
            _authorizedLossEventTypes = (await _lossEventService.GetManageableLossEventTypes()).ToList();

            // In Create mode no deletability check runs, so DeleteDisabled keeps its default of
            // false.
            if (ModalAction == ModalAction.Modify)
            {
                // Modify mode needs the parent to supply LossEvent, because the null fallback in
                // OnParametersSet runs after OnInitializedAsync in the Blazor lifecycle.
                var isDeletable = await _lossEventService.IsDeletable(LossEvent.LossEventId);
                DeleteDisabled = !isDeletable;
            }

            await base.OnInitializedAsync();
        }

        protected override void OnParametersSet()
        {
            // Only replaces a missing model, so a create modal opened without a LossEvent still
            // gets an object to bind to, and an existing one is kept.
            LossEvent ??= new LossEventModel();
        }

        private Task CloseModalAsync()
        {
            // false tells the parent nothing was saved.
            return OnClose.InvokeAsync(false);
        }

        private async Task HandleValidSubmitAsync() {
            switch (ModalAction)
            {
                case ModalAction.Create:
                    await _lossEventService.Add(LossEvent);
                    break;
                case ModalAction.Modify:
                    await _lossEventService.Modify(LossEvent);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Reached only after the service call returns; if Add or Modify throws, OnClose is not
            // invoked.
            await OnClose.InvokeAsync(true);
        }

        private async Task DeleteLossEventAsync()
        {
            await _lossEventService.Delete(LossEvent.LossEventId);
            await OnClose.InvokeAsync(true);
        }
    }
}
