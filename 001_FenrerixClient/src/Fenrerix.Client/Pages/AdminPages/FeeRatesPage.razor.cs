/*
 * Lists all fee rates for supervisors with a complete profile and opens FeeRatesModal to add or
 * edit one. OnInitializedAsync loads the rates through GetRates, which also derives each rate's
 * end date from the next-newer rate of the same kind. BuildRenderTree then renders them as a
 * sorted table. After a modal closes without being cancelled, the list is fetched and derived
 * again, so the page reflects changes made in the modal.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Blazored.Modal.Services;
using Blazored.Modal;
using Microsoft.AspNetCore.Components.Web;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Domain.Core;
using Fenrerix.Models;

namespace Fenrerix.Client.Pages.AdminPages
{
    [Authorize(Roles = "Supervisor", Policy = "ProfileComplete")]
    [Layout(typeof(AdminLayout))]
    [Route("/admin/godtgoerelsessatser")]
    public class FeeRatesPage : ComponentBase
    {
        [Inject] private IFeeRateService FeeRateService { get; set; } = default!;
        [CascadingParameter] public IModalService ModalService { get; set; } = default!;
        /// <summary>
        /// Holds the rates with EndDate filled in by GetRates; the list is cleared and refilled in
        /// place on every load.
        /// </summary>
        private IList<FeeRateModel> _models { get; set; } = new List<FeeRateModel>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddMarkupContent(2, "Fenrerix | Godtgørelsessatser");
            }));
            builder.CloseComponent();

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "d-flex flex-column gap-1 bg-white p-2");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "d-flex flex-row justify-content-between align-items-baseline border-bottom border-2 pb-2 mb-4");
            builder.AddMarkupContent(8, "<h1>Godtgørelsessatser</h1>");
            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "class", "btn btn-primary");
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddFeeRate));
            builder.AddContent(12, "Ny sats");
            builder.CloseElement();
            builder.CloseElement();

            if (_models != null)
            {
                builder.OpenElement(13, "div");
                builder.OpenElement(14, "table");
                builder.AddAttribute(15, "class", "table border-top align-middle");
                builder.AddMarkupContent(16,
                    "<thead><tr><th class=\"col-2 fw-normal\">Hændelsestype</th>" +
                    "<th class=\"col-3 fw-normal\">Sats</th>" +
                    "<th class=\"col-2 fw-normal text-end\">Startdato</th>" +
                    "<th class=\"col-2 fw-normal text-end\">Slutdato</th>" +
                    "<th class=\"col-2 fw-normal text-end\">Beløb</th>" +
                    "<th class=\"col-1 fw-normal text-center\">Redigér</th></tr></thead>");

                builder.OpenElement(17, "tbody");
                // Display order is independent of the order GetRates produces. Rows are sorted by
                // the loss event type's display name, then by FeeRateType's own ordering, then
                // newest start date first, so the current rate heads each block.
                var orderedModels = _models
                    .OrderBy(x => EnumHelper.GetDisplayName(x.LossEventType))
                    .ThenBy(x => x.FeeRateType)
                    .ThenByDescending(x => x.StartDate);

                foreach (var model in orderedModels)
                {
                    builder.OpenElement(18, "tr");

                    builder.OpenElement(19, "td");
                    builder.AddAttribute(20, "class", "col-2");
                    builder.AddContent(21, EnumHelper.GetDisplayName(model.LossEventType));
                    builder.CloseElement();

                    builder.OpenElement(23, "td");
                    builder.AddAttribute(24, "class", "col-4");
                    builder.AddContent(25, EnumHelper.GetDisplayName(model.FeeRateType));
                    builder.CloseElement();

                    builder.OpenElement(27, "td");
                    builder.AddAttribute(28, "class", "col-1 text-end");
                    // Every listed rate is expected to have a start date and an amount; the ! and
                    // .Value read them directly.
                    builder.AddContent(29, model.StartDate!.Value.ToSytenexListDate());
                    builder.CloseElement();

                    // The newest rate of each kind has no successor, so its end date is null and
                    // shown as a dash.
                    if (model.EndDate.HasValue)
                    {
                        builder.OpenElement(30, "td");
                        builder.AddAttribute(31, "class", "col-2 text-end");
                        builder.AddContent(32, model.EndDate.Value.ToSytenexListDate());
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.AddMarkupContent(33, "<td class=\"col-2 text-end\">-</td>");
                    }

                    builder.OpenElement(34, "td");
                    builder.AddAttribute(35, "class", "col-2 text-end");
                    // Shows two decimals with the current culture's separators; for example,
                    // 1234.5 becomes 1,234.50 in an English culture.
                    builder.AddContent(36, model.FeeRateAmount!.Value.ToString("N2"));
                    builder.CloseElement();

                    builder.OpenElement(38, "td");
                    builder.AddAttribute(39, "class", "col-1 text-center");
                    builder.OpenElement(40, "button");
                    builder.AddAttribute(41, "type", "button");
                    builder.AddAttribute(42, "class", "btn");
                    builder.AddAttribute(43, "aria-label", "Rediger sats");
                    builder.AddAttribute(44, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowFeeRatesModal(model, ModalAction.Modify)));
                    builder.AddMarkupContent(45, "<i class=\"fa-regular fa-pencil\"></i>");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            await GetRates();
            await base.OnInitializedAsync();
        }

        private async Task AddFeeRate()
        {
            // Opens the modal in Create mode with a new empty model.
            await ShowFeeRatesModal(new FeeRateModel(), ModalAction.Create);
        }

        private async Task ShowFeeRatesModal(FeeRateModel feeRateModel, ModalAction action = ModalAction.Modify)
        {
            var modalOptions = new ModalOptions();
            var modalParameters = new ModalParameters
            {
                { "FeeRate", feeRateModel },
                { "ModalAction", action },
            };

            // The title is empty because the modal draws its own header from ModalActionName.
            var modalForm = ModalService.Show<FeeRatesModal>("", modalParameters, modalOptions);
            var result = await modalForm.Result;

            // Any close that is not cancelled triggers a reload, so end dates are recomputed from
            // the server's current set.
            if (result.Cancelled == false)
            {
                await GetRates();
            }
        }

        private async Task GetRates()
        {
            var rates = await FeeRateService.GetAsync();
            _models.Clear();

            // Sorting newest first before grouping matters: GroupBy keeps source order within each
            // group, so every group is walked from the newest rate down.
            foreach (var feeRatesPerLossEventTypeAndFeeRateType in rates.OrderByDescending(x => x.StartDate).GroupBy(x => new { x.LossEventType, x.FeeRateType }))
            {
                FeeRateModel? previousFeeRateModel = null;

                foreach (var feeRateModel in feeRatesPerLossEventTypeAndFeeRateType)
                {
                    // Each rate ends the day before the next-newer one starts. For example, starts
                    // of 1 July and 1 January in one group give the July rate no end date and the
                    // January rate an end of 30 June. A predecessor without a StartDate yields a
                    // null end.
                    feeRateModel.EndDate = previousFeeRateModel?.StartDate?.AddDays(-1);
                    previousFeeRateModel = feeRateModel;
                    _models.Add(feeRateModel);
                }
            }
        }
    }
}
