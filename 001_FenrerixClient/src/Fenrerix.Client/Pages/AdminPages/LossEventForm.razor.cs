/*
 * Form body for the loss event modal that binds to the very LossEventModel instance held by the
 * cascading LossEventEditModal. Because both share one object, edits made here are what the modal
 * later submits. The delegate parameter leaves the decision about allowed event types to the
 * parent.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Fenrerix.Domain.Core;
using Fenrerix.Models;

namespace Fenrerix.Client.Pages.AdminPages
{
    [Layout(typeof(AdminLayout))]
    public partial class LossEventForm : ComponentBase
    {
        private LossEventModel Model { get; set; }

        [CascadingParameter]
        public LossEventEditModal EditModal { get; set; }

        [Parameter]
        public Func<LossEventType, bool> AuthorizedLossEventTypesContainsType { get; set; }

        protected override Task OnInitializedAsync()
        {
            // Requires the cascading modal; if EditModal is null, this line throws.
            Model = EditModal.LossEvent;

            return base.OnInitializedAsync();
        }
    }
}
