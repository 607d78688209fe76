/*
 * Shows a modal dialog for creating or editing one fee rate, built by hand in BuildRenderTree
 * inside SytenexModalBase. The caller passes a FeeRateModel and a ModalAction. OnInitializedAsync
 * records the starting date and loads the loss event types the user may manage, which reach
 * FeeRatesForm as a membership test. On a valid submit the rate is checked for a same-date
 * duplicate where needed, saved through IFeeRateService, and the modal closes; if a duplicate is
 * found the modal stays open with a message in the footer. In Modify mode a delete panel is shown
 * as well.
 */
using Blazored.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Domain.Core;
using Fenrerix.Models;

namespace Fenrerix.Client.Pages.AdminPages
{
    [Layout(typeof(AdminLayout))]
    public class FeeRatesModal : ComponentBase
    {
        [Inject] private ILossEventService LossEventService { get; set; } = default!;
        [Inject] private IFeeRateService FeeRateService { get; set; } = default!;
        [Parameter] public FeeRateModel FeeRate { get; set; } = default!;
        [CascadingParameter] public BlazoredModalInstance ModalInstance { get; set; } = default!;
        [Parameter] public ModalAction ModalAction { get; set; }

        /// <summary>
        /// Holds the start date as it was when the modal opened, or null if the rate had none.
        /// HandleValidSubmit compares it with the current date to decide whether a duplicate check
        /// is needed.
        /// </summary>
        private DateTimeOffset? OriginalStartDate { get; set; }
        /// <summary>
        /// Starts empty and is replaced, not filled, in OnInitializedAsync. Until then the
        /// membership test handed to FeeRatesForm answers false for every type.
        /// </summary>
        private IList<LossEventType> _authorizedLossEventTypes = new List<LossEventType>();

        /// <summary>
        /// Message shown in red in the footer; null or empty hides the element. It is set when a
        /// duplicate date is found and cleared at the start of each submit.
        /// </summary>
        private string? FooterText { get; set; }

        /// <summary>
        /// Header verb for the two supported actions; any other ModalAction value throws while
        /// rendering.
        /// </summary>
        private string ModalActionName =>
            ModalAction switch
            {
                ModalAction.Create => "Opret",
                ModalAction.Modify => "Redigér",
                _ => throw new ArgumentOutOfRangeException(),
            };

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SytenexModalBase>(0);
            builder.AddComponentParameter(1, "HeaderTitle", ModalActionName);
            builder.AddComponentParameter(2, "HeaderTitleBold", "sats");
            // The header close and the footer's secondary button both end in Close, as do the
            // successful save and delete paths.
            builder.AddComponentParameter(3, "Close", EventCallback.Factory.Create(this, Close));
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(modalBody =>
            {
                modalBody.OpenComponent<EditForm>(5);
                modalBody.AddComponentParameter(6, "Model", FeeRate);
                modalBody.AddComponentParameter(7, "OnValidSubmit",
                    EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
                modalBody.AddAttribute(8, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    form.OpenComponent<DataAnnotationsValidator>(9);
                    form.CloseComponent();

                    // Passes this modal down so nested components such as FeeRatesForm can reach
                    // it and its public members, such as ResetFooterText.
                    form.OpenComponent<CascadingValue<FeeRatesModal>>(11);
                    form.AddComponentParameter(12, "Value", this);
                    form.AddAttribute(13, "ChildContent", (RenderFragment)(cascade =>
                    {
                        cascade.OpenComponent<FeeRatesForm>(14);
                        // The delegate is bound to the list instance that exists at this render.
                        // OnInitializedAsync assigns a new list, so the render after loading
                        // builds a new delegate over the loaded list; the render during the await
                        // passes one over the empty list.
                        cascade.AddComponentParameter(15, "AuthorizedLossEventTypesContainsType",
                            new Func<LossEventType, bool>(_authorizedLossEventTypes.Contains));
                        cascade.CloseComponent();
                    }));
                    form.CloseComponent();

                    form.OpenElement(17, "div");
                    form.AddAttribute(18, "class", "modal-footer d-flex");
                    if (!string.IsNullOrEmpty(FooterText))
                    {
                        form.OpenElement(19, "i");
                        form.AddAttribute(20, "class", "me-3 text-danger");
                        form.AddContent(21, (MarkupString)FooterText);
                        form.CloseElement();
                    }

                    // The two footer branches differ only in the secondary button's label:
                    // Annuller when creating and Luk when editing. Both submit through the Gem
                    // button, which runs EditForm validation and then HandleValidSubmit.
                    if (ModalAction != ModalAction.Modify)
                    {
                        form.AddMarkupContent(22, "<button type=\"submit\" class=\"btn btn-primary\">Gem</button>");
                        form.OpenElement(23, "button");
                        form.AddAttribute(24, "type", "button");
                        form.AddAttribute(25, "class", "btn btn-secondary");
                        form.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                        form.AddContent(27, "Annuller");
                        form.CloseElement();
                    }
                    else
                    {
                        form.AddMarkupContent(28, "<button type=\"submit\" class=\"btn btn-primary\">Gem</button>");
                        form.OpenElement(29, "button");
                        form.AddAttribute(30, "type", "button");
                        form.AddAttribute(31, "class", "btn btn-secondary");
                        form.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                        form.AddContent(33, "Luk");
                        form.CloseElement();
                    }

                    form.CloseElement();
                }));
                modalBody.CloseComponent();

                // Delete is offered only when editing. The panel sits outside the EditForm, so
                // deleting does not run validation.
                if (ModalAction == ModalAction.Modify)
                {
                    modalBody.OpenComponent<SytenexConfirmDeletePanel>(34);
                    modalBody.AddComponentParameter(35, "class", "modal-footer");
                    modalBody.AddComponentParameter(36, "ButtonText", "Slet sats");
                    modalBody.AddComponentParameter(37, "WarningText", "Vil du slette denne sats?");
                    modalBody.AddComponentParameter(38, "Clicked", EventCallback.Factory.Create(this, DeleteFeeRateAsync));
                    modalBody.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Captures the start date first and then awaits the loss event types. Blazor renders once
        /// during that await and again after it completes.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            if (FeeRate.StartDate != null)
            {
                OriginalStartDate = FeeRate.StartDate.Value;
            }

            _authorizedLossEventTypes = (await LossEventService.GetManageableLossEventTypes()).ToList();

            await base.OnInitializedAsync();
        }

        private void Close()
        {
            ModalInstance.CloseAsync();
        }

        /// <summary>
        /// Public so that components holding this modal, which cascades itself to its form, can
        /// clear the message.
        /// </summary>
        public void ResetFooterText()
        {
            FooterText = null;
        }

        private async Task HandleValidSubmit()
        {
            // Clearing first means an old duplicate message never outlives a later submit that
            // succeeds or finds the duplicate again.
            ResetFooterText();

            switch (ModalAction)
            {
                case ModalAction.Create:
                    // A null StartDate is sent as the default value of its type. If a rate with
                    // the same loss event type, fee rate type and date exists, nothing is saved
                    // and the modal stays open.
                    if (await FeeRateService.FeeRateIsDuplicate(FeeRate.LossEventType, FeeRate.FeeRateType,
                            FeeRate.StartDate ?? default))
                    {
                        FooterText = "Der findes allerede en sats for denne dato.";
                    }
                    else
                    {
                        await FeeRateService.AddAsync(FeeRate);
                        Close();
                    }

                    break;
                case ModalAction.Modify:
                    // The duplicate check runs only when the rate had a start date and it was
                    // changed. For example, a rate opened and saved with 1 March goes straight to
                    // ModifyAsync, while changing it to 1 April first asks whether 1 April is
                    // taken, so an unchanged rate never collides with itself.
                    if (OriginalStartDate != null && OriginalStartDate != FeeRate.StartDate)
                    {
                        if (await FeeRateService.FeeRateIsDuplicate(FeeRate.LossEventType, FeeRate.FeeRateType,
                                FeeRate.StartDate ?? default))
                        {
                            FooterText = "Der findes allerede en sats for denne dato.";
                        }
                        else
                        {
                            await FeeRateService.ModifyAsync(FeeRate);
                            Close();
                        }
                    }
                    else
                    {
                        await FeeRateService.ModifyAsync(FeeRate);
                        Close();
                    }

                    break;
                default:
                    // Reached only for a value other than the two known actions, which fails here
                    // just as it does in ModalActionName.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Deletes by FeeRateId and then closes. It is wired to the confirm-delete panel's Clicked
        /// callback.
        /// </summary>
        private async Task DeleteFeeRateAsync()
        {
            await FeeRateService.DeleteAsync(FeeRate.FeeRateId);
            Close();
        }
    }
}
