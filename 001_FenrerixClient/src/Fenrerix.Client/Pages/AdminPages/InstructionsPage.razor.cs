/*
 * Admin page, limited to the SystemAdministrator role under the ProfileComplete policy, that lists
 * instruction texts in one table with two sections: case-card types and case-creation steps.
 * OnInitializedAsync loads all texts through the instructions service, and until that finishes
 * only the heading renders. Each row's edit button opens InstructionsModal<T> on that row's own
 * model object. A non-cancelled result triggers a full reload from the service, so the table shows
 * the saved text.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Fenrerix.Client.Services;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;


namespace Fenrerix.Client.Pages.AdminPages
{


    [Layout(typeof(AdminLayout))]
    [Authorize(Roles = "SystemAdministrator", Policy = "ProfileComplete")]
    [Route("/admin/vejledningstekster")]
    public class InstructionsPage : ComponentBase
    {
        [Inject] private IInstructionsService InstructionsService { get; set; }


        /// <summary>
        /// Null until the first load completes. BuildRenderTree checks it before drawing the table.
        /// </summary>
        private InstructionsInfo? _instructions { get; set; }
        [CascadingParameter] public IModalService ModalService { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Fenrerix | Vejledningstekster")));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "d-flex flex-column gap-1 bg-white p-2");
            builder.AddMarkupContent(5, "<div class=\"d-flex flex-row justify-content-between align-items-baseline border-bottom border-2 pb-2 mb-4\"><h1>Vejledningstekster</h1></div>");
            if (_instructions is not null)
            {
                builder.OpenElement(6, "div");
                builder.OpenElement(7, "table");
                builder.AddAttribute(8, "class", "table border-top align-middle");
                builder.AddMarkupContent(9, "<thead><tr><th class=\"col-4 fw-normal\">Type</th><th class=\"col-7 fw-normal\">Tekst</th><th class=\"col-1 fw-normal text-center\">Redigér</th></tr></thead>");
                builder.OpenElement(10, "tbody");
                builder.AddMarkupContent(11, "<tr><th colspan=\"3\" class=\"fw-bold \">Sagskort</th></tr>");
                // Rows are ordered by the enum's display name, not its numeric value. For example,
                // labels 'B' (value 0) and 'A' (value 1) are shown as A, then B.
                foreach (var caseCard in _instructions.CaseCardInstructions.OrderBy(x => EnumHelper.GetDisplayName(x.Enum)))
                {
                    // ShowRow returns a RenderFragment, and each call embeds exactly one table row
                    // for that model.
                    builder.AddContent(12, ShowRow<CaseCardType>(caseCard));
                }
                builder.AddMarkupContent(13, "<tr><th colspan=\"3\" class=\"fw-bold \">Sagsanmeldelsessider</th></tr>");
                // Creation steps are sorted the same way, by display name, under their own section
                // header row.
                foreach (var creationStep in _instructions.CreationStepInstructions.OrderBy(x => EnumHelper.GetDisplayName(x.Enum)))
                {
                    builder.AddContent(14, ShowRow<CreateStepEnum>(creationStep));
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            await GetInstructions();
            await base.OnInitializedAsync();
        }

        /// <summary>
        /// Generic over the enum type, so one method serves both sections. The model reference
        /// itself is passed to the modal, so edits made there land on the object this table
        /// displays.
        /// </summary>
        private async Task ModifyInstructionsModal<T>(IInstructionModel<T> model) where T : struct, Enum
        {
            var options = new ModalOptions();

            var parameter = new ModalParameters();
            parameter.Add(nameof(InstructionsModal<T>.Model), model);
            var dialog = ModalService.Show<InstructionsModal<T>>("", parameter, options);
            var result = await dialog.Result;
            // A cancelled modal restores the text itself, so only a saved change needs a reload.
            // Replacing _instructions takes effect in the re-render that follows the completed
            // event handler.
            if (result.Cancelled == false)
            {
                await GetInstructions();
            }

        }


        private async Task GetInstructions()
        {
            _instructions = await InstructionsService.GetAllAsync();
        }

        /// <summary>
        /// Builds one row: the display name, the current text and an edit button. The button's
        /// handler captures this model, so each button opens the modal for its own row.
        /// </summary>
        private RenderFragment ShowRow<T>(IInstructionModel<T> model) where T : struct, Enum
        {
            return x =>
            {
                x.OpenElement(0, "tr");
                x.OpenElement(0, "td");
                x.AddAttribute(0, "class", "col-4");
                x.AddContent(0, EnumHelper.GetDisplayName(model.Enum));

                x.CloseElement();
                x.OpenElement(0, "td");
                x.AddAttribute(0, "class", "col-7");
                x.AddContent(0, model.Text);

                x.CloseElement();
                x.OpenElement(0, "td");
                x.AddAttribute(0, "class", "col-1 text-center");
                x.OpenElement(0, "button");
                x.AddAttribute(0, "type", "button");
                x.AddAttribute(0, "class", "btn");
                x.AddAttribute(0, "aria-label", "rediger vejledningstekst");
                x.AddAttribute(0, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ModifyInstructionsModal(model)));
                x.AddMarkupContent(0, "<i class=\"fa-regular fa-pencil\"></i>");
                x.CloseElement();
                x.CloseElement();
                x.CloseElement();
            };
        }
    }
}
