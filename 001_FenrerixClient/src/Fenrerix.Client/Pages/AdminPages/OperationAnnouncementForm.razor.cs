/*
 * Form body for the operation announcement modal that binds to the announcement object exposed by
 * the cascading OperationAnnouncementModal, so edits land directly on the modal's instance.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Fenrerix.Models;

namespace Fenrerix.Client.Pages.AdminPages
{
    [Layout(typeof(AdminLayout))]
    public partial class OperationAnnouncementForm : ComponentBase
    {
        private OperationAnnouncementModel Model { get; set; }

        [CascadingParameter]
        public OperationAnnouncementModal EditModal { get; set; }

        protected override Task OnInitializedAsync()
        {          
            // If no modal cascades a value, Model stays null rather than throwing.
            if (EditModal is not null)
            {
                Model = EditModal.OperationAnnouncement;
            }

            return base.OnInitializedAsync();
        }
    }
}
