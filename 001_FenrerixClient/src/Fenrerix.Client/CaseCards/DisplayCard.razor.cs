/*
 * Renders a case card as a Bootstrap accordion with a header, an instruction panel, the caller's
 * content, attachments, a checklist and last-change details. When the cascaded TemporalAsOf value
 * is set, the card is treated as historic, and the history button, checklist and last-change
 * footer are left out. On initialization it builds the element id, loads the instruction text for
 * the card type and marks the card's page notifications as read. Bootstrap collapses and expands
 * the body in the browser while _collapsed tracks that state on the server side.
 * SetShowInstructions reads _collapsed and uses the JavaScript module imported after rendering to
 * expand a collapsed card when instructions are requested.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.Attachments;
using Fenrerix.Client.Shared.Instructions;
using Fenrerix.Client.Shared.Timeline;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Blazored.Modal.Services;
using Blazored.Modal;
using Fenrerix.Shared;

namespace Fenrerix.Client.CaseCards
{
    /// <summary>
    /// Builds its markup in code rather than Razor, so every element carries CssScope explicitly
    /// for the isolated styles to apply.
    /// </summary>
    public class DisplayCard : ComponentBase
    {
        /// <summary>
        /// The scope attribute used by the component's isolated styles
        /// </summary>
        private const string CssScope = "b-98i19lqqoa";

        /// <summary>
        /// The instruction text that is loaded
        /// </summary>
        private string _instructionText { get; set; }

        /// <summary>
        /// Indicates whether the instruction panel should be displayed.
        /// </summary>
        private bool _showInstruction { get; set; }

        /// <summary>
        /// Indicates whether the card is currently collapsed
        /// </summary>
        private bool _collapsed { get; set; }

        /// <summary>
        /// A list of notifications for the page
        /// </summary>
        [CascadingParameter]
        public IList<NotificationInfo> PageNotifications { get; set; }

        /// <summary>
        /// The case card to display
        /// </summary>
        [Parameter, EditorRequired]
        public CaseCardModel CaseCard { get; set; }

        /// <summary>
        /// The html to be rendered inside the case card
        /// </summary>
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        /// <summary>
        /// Do not show the upload and delete button, when showing a case card as historic data
        /// </summary>
        [Parameter]
        public bool DisableAttachmentModification { get; set; }

        /// <summary>
        /// Allow modification of attachments even when the case has ended.
        /// </summary>
        [Parameter]
        public bool EnableAttachmentModificationAfterCaseClosed { get; set; }

        /// <summary>
        /// Start the case card in a collapsed state.
        /// </summary>
        [Parameter]
        public bool StartCollapsed { get; set; }

        /// <summary>
        /// A card is historic whenever any as-of value is cascaded, whatever that value is.
        /// </summary>
        public bool IsHistoricCard => TemporalAsOf != null;

        /// <summary>
        /// The parameter set to control if the case card displays the current information or the historical information.
        /// </summary>
        [CascadingParameter(Name = nameof(TemporalAsOf))]
        public long? TemporalAsOf { get; set; }

        /// <summary>
        /// Service to show modals
        /// </summary>
        [CascadingParameter]
        public IModalService ModalService { get; set; }

        /// <summary>
        /// The number of notifications found for the card
        /// </summary>
        private int NotificationCount => PageNotifications?.Count(x => x.EntityId == CaseCard.CaseCardId) ?? 0;

        /// <summary>
        /// Stays empty until OnInitializedAsync runs. It is the accordion id, and with "child"
        /// appended it is the id of the collapsible body, which both the Bootstrap attributes and
        /// the toggleCollapse call target.
        /// </summary>
        private string _id = "";
        /// <summary>
        /// A new 32-character hex GUID for each component instance, shared by InstructionButton and
        /// InstructionArea so the two refer to the same panel.
        /// </summary>
        private readonly string _instructionId = Guid.NewGuid().ToString("N");
        /// <summary>
        /// Assigned only in OnAfterRenderAsync, so it is usable only once a render has completed.
        /// </summary>
        private IJSObjectReference Module = null!;

        /// <summary>
        /// A service to get and set notifications allocated to a user
        /// </summary>
        [Inject]
        private INotificationService NotificationService { get; set; }

        /// <summary>
        /// The initializer lets CaseFile.CaseFileId be read even when no case file is cascaded.
        /// </summary>
        [CascadingParameter] public CaseFileModel CaseFile { get; set; } = new CaseFileModel();

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        [Inject]
        private IInstructionsService InstructionsService { get; set; }

        [Inject]
        private IRoleService RoleService { get; set; }

        [Inject]
        private ICaseFileService CaseFileService { get; set; }

        /// <summary>
        /// Renders the card as an accordion with header, instructions, content, attachments, checklist and last change info
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers must stay fixed for each source position so the render diff can
            // match frames. Gaps such as 28, 45 and 60 are allowed.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "accordion");
            builder.AddAttribute(2, "id", _id);
            // Adds the scope attribute with no value, which is what the scoped CSS selectors match
            // on.
            builder.AddAttribute(3, CssScope);

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "accordion-item");
            builder.AddAttribute(6, CssScope);

            // Header
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "accordion-header");
            builder.AddAttribute(9, "aria-label", _id);
            builder.AddAttribute(10, CssScope);

            builder.OpenElement(11, "button");
            // The "collapsed" class and aria-expanded have to agree with the body's "show" class,
            // or Bootstrap starts with the button and the body out of step.
            builder.AddAttribute(12, "class", "accordion-button p-2 " + (StartCollapsed ? "collapsed" : ""));
            builder.AddAttribute(13, "type", "button");
            builder.AddAttribute(14, "data-bs-toggle", "collapse");
            builder.AddAttribute(15, "data-bs-target", "#" + _id + "child");
            builder.AddAttribute(16, "aria-expanded", !StartCollapsed);
            builder.AddAttribute(17, "aria-controls", _id + "child");
            // Bootstrap performs the actual toggle through the data-bs attributes. This handler
            // only flips _collapsed to keep it in step.
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleCollapse));
            builder.AddAttribute(19, CssScope);

            builder.OpenElement(20, "h6");
            builder.AddAttribute(21, "class", "mb-0 panel-space fw-bold");
            builder.AddAttribute(22, CssScope);
            builder.AddContent(23, CaseCard.CaseCardHeader);
            builder.CloseElement();

            // Shows a badge only for a positive count. With a null list or no matches, nothing is
            // rendered.
            if (NotificationCount > 0)
            {
                builder.OpenElement(24, "span");
                builder.AddAttribute(25, "class", "notification-circle");
                builder.AddAttribute(26, CssScope);
                builder.AddContent(27, NotificationCount);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "button-panel align-items-center");
            builder.AddAttribute(31, CssScope);

            // The instruction button appears only when the loaded text has visible characters.
            if (!_instructionText.IsNullOrWhiteSpace())
            {
                builder.OpenComponent<InstructionButton>(32);
                builder.AddComponentParameter(33, "Id", _instructionId);
                builder.AddComponentParameter(34, "ShowInstructions", _showInstruction);
                builder.AddComponentParameter(35, "OnSetShowInstructions", EventCallback.Factory.Create<bool>(this, SetShowInstructions));
                builder.CloseComponent();
            }

            // History is offered only for the current version of a card, not for a card already
            // showing historic data.
            if (!IsHistoricCard)
            {
                builder.OpenElement(36, "button");
                builder.AddAttribute(37, "type", "button");
                builder.AddAttribute(38, "class", "btn px-2 focus-ring");
                builder.AddAttribute(39, "aria-label", "Vis historik");
                builder.AddAttribute(40, "data-bs-toggle", "tooltip");
                builder.AddAttribute(41, "title", "Vis historik");
                builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowHistory));
                builder.AddAttribute(43, CssScope);
                // Raw markup bypasses AddAttribute, so the scope attribute is written into the tag
                // string by hand.
                builder.AddMarkupContent(44, "<i class=\"fa-regular fa-clock-rotate-left\" " + CssScope + "></i>");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Body
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "id", _id + "child");
            // The body starts with "show" unless StartCollapsed is set. data-bs-parent ties it to
            // the outer accordion through _id.
            builder.AddAttribute(48, "class", "accordion-collapse collapse " + (StartCollapsed ? "" : "show"));
            builder.AddAttribute(49, "aria-labelledby", _id);
            builder.AddAttribute(50, "data-bs-parent", "#" + _id);
            builder.AddAttribute(51, CssScope);

            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "accordion-body p-0 d-flex flex-column");
            builder.AddAttribute(54, CssScope);

            // Always rendered. Visibility is decided inside through Show, and it reports changes
            // back through the same callback as the button.
            builder.OpenComponent<InstructionArea>(55);
            builder.AddComponentParameter(56, "Id", _instructionId);
            builder.AddComponentParameter(57, "Show", _showInstruction);
            builder.AddComponentParameter(58, "Text", _instructionText);
            builder.AddComponentParameter(59, "OnSetShowInstructions", EventCallback.Factory.Create<bool>(this, SetShowInstructions));
            builder.CloseComponent();

            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "d-flex flex-column gap-2 p-3");
            builder.AddAttribute(63, CssScope);
            builder.AddContent(64, ChildContent);
            builder.CloseElement();

            if (CaseCard.AllowAttachments)
            {
                builder.OpenComponent<SytenexAttachmentsArea>(65);
                builder.AddComponentParameter(66, "CaseCard", CaseCard);
                builder.AddComponentParameter(67, "CaseFileId", CaseFile.CaseFileId);
                builder.AddComponentParameter(68, "DisableModification", DisableAttachmentModification);
                builder.AddComponentParameter(69, "EnableModificationAfterCaseClosed", EnableAttachmentModificationAfterCaseClosed);
                // Keying on the CaseCard instance makes a different card object create a new
                // attachments component instead of reusing the old one's state. It must be set
                // between opening and closing the component.
                builder.SetKey(CaseCard);
                builder.CloseComponent();
            }

            // The checklist is shown to users who may modify or delete the card, and only on a
            // current card.
            if ((CaseCard.UserIsAllowedToModify || CaseCard.UserIsAllowedToDelete) && !IsHistoricCard)
            {
                builder.OpenComponent<Checklist>(70);
                builder.AddComponentParameter(71, "CaseCard", CaseCard);
                builder.AddComponentParameter(72, "CaseFileId", CaseFile.CaseFileId);
                builder.CloseComponent();
            }
            builder.CloseElement();

            // Last change information
            if (!IsHistoricCard)
            {
                builder.OpenElement(73, "div");
                builder.AddAttribute(74, "class", "m-0 pt-0 pb-2 px-3 fw-light label d-flex justify-content-between align-items-center");
                builder.AddAttribute(75, CssScope);

                builder.OpenElement(76, "label");
                builder.AddAttribute(77, CssScope);
                builder.AddContent(78, "Sidst redigeret: ");
                // The null-conditional chain renders empty text when there is no last-change
                // transaction.
                builder.AddContent(79, CaseCard?.LastChangeTransaction?.UserName);
                builder.AddContent(80, ", ");
                builder.AddContent(81, CaseCard?.LastChangeTransaction?.Timestamp.ToSytenexDateWithTime());
                builder.CloseElement();

                builder.CloseElement();
            }
            // Closes the collapsible body, the accordion item and the accordion, so the
            // last-change footer collapses together with the body.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Runs after each render, including the first, and replaces Module with the imported
            // module each time.
            Module = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "./CaseCards/DisplayCard.razor.js");
            await base.OnAfterRenderAsync(firstRender);
        }

        protected override async Task OnInitializedAsync()
        {
            // For example, a current card with id 42 gets "_42" and a body id of "_42child". Every
            // historic card gets "_HistoricCardId".
            _id = IsHistoricCard ? "_HistoricCardId" : "_" + $"{CaseCard?.CaseCardId}";
            _collapsed = StartCollapsed;

            // Instructions are looked up by card type, not by the individual card. CaseCard is
            // assumed non-null here.
            _instructionText = await InstructionsService.GetInstruction(CaseCard!.CaseCardType);
            await base.OnInitializedAsync();

            // Each matching notification is marked read with one awaited call, one after another.
            // Nothing is removed from the cascaded list here.
            if (PageNotifications != null)
            {
                foreach (NotificationInfo notification in PageNotifications.Where(x => x.EntityId == CaseCard.CaseCardId))
                    await NotificationService.MarkAsRead(notification.NotificationId);
            }
        }

        /// <summary>
        /// Called by both InstructionButton and InstructionArea. On a collapsed card any request
        /// forces the panel visible and expands the body through JavaScript, then clears
        /// _collapsed. For example, collapsed with show=false gives _showInstruction=true and an
        /// expanded card. On an expanded card the value is simply stored.
        /// </summary>
        public async Task SetShowInstructions(bool show)
        {
            _showInstruction = show;
            if (_collapsed)
            {
                _showInstruction = true;
                await Module.InvokeVoidAsync("toggleCollapse", _id + "child");
                _collapsed = !_collapsed;
            }
        }

        /// <summary>
        /// Opens TimelineModal with an empty title and default options, passing the case file id,
        /// card id and header under the modal's property names.
        /// </summary>
        protected async Task ShowHistory()
        {
            var options = new ModalOptions();

            var paramaters = new ModalParameters();
            // Keys come from nameof, so renaming a TimelineModal property keeps these parameters
            // matched.
            paramaters.Add(nameof(TimelineModal.CaseFileId), CaseFile.CaseFileId);
            paramaters.Add(nameof(TimelineModal.CaseCardId), CaseCard.CaseCardId);
            paramaters.Add(nameof(TimelineModal.Description), CaseCard.CaseCardHeader);

            ModalService.Show<TimelineModal>("", paramaters, options);
        }

        /// <summary>
        /// Tracks only the server-side flag. The DOM state is changed by Bootstrap, and
        /// SetShowInstructions relies on this flag to know whether to expand.
        /// </summary>
        private void ToggleCollapse()
        {
            _collapsed = !_collapsed;
        }
    }
}
