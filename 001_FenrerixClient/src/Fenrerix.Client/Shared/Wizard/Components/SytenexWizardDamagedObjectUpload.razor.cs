/*
 * Lists the temporary attachments for one case card and lets the user add or change them.
 * OnInitializedAsync and later change notifications both go through FetchAttachments, which asks
 * the attachment service for the whole list by UserId and CaseCardId and replaces the local copy.
 * BuildRenderTree shows a heading with the attachment count and a drag-and-drop upload, plus a
 * carousel when at least one attachment exists. Both children call back into AttachmentsChanged,
 * so any upload or carousel change leads to a full refetch. The upload and carousel sit inside a
 * cascading "ModificationEnabled" value of true.
 */
using Fenrerix.Domain;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Models;
using System.Text.Json;
using Fenrerix.Client.Services;
using Fenrerix.Models.CaseCards;
using Fenrerix.Client.Shared.Attachments;
using Fenrerix.Domain.Core;

namespace Fenrerix.Client.Shared.Wizard
{
    public class SytenexWizardDamagedObjectUpload : ComponentBase
    {
        #region Injects
        /// <summary>
        /// Injected AttachmentService.
        /// </summary>
        [Inject]
        private IAttachmentService _attachmentService { get; set; } = default!;
        #endregion
        #region Parameter
        /// <summary>
        /// The casecard to make upload available on.
        /// </summary>
        [Parameter, EditorRequired]
        public CaseCardModel CaseCard { get; set; } = default!;

        [Parameter, EditorRequired]
        public Guid UserId { get; set; } = default!;
        #endregion
        #region Properties
        /// <summary>
        /// Determines if the card is shown as of a point in time.
        /// </summary>
        public bool IsHistoricCard { get => TemporalAsOf != null; }

        /// <summary>
        /// Is the TemporalAsOf set to cascade from above?
        /// </summary>
        [CascadingParameter(Name = "TemporalAsOf")]
        public long? TemporalAsOf { get; set; }

        /// <summary>
        /// The casefile cascaded from above.
        /// </summary>
        [CascadingParameter]
        public CaseFileModel? CaseFile { get; set; } = null!;
        #endregion
        #region Fields
        /// <summary>
        /// Starts as an empty list rather than null, so a render before the fetch finishes shows
        /// "Bilag (0)" and no carousel instead of failing on Count.
        /// </summary>
        private IList<AttachmentModel> _attachments = new List<AttachmentModel>();
        #endregion
        #region Methods
        /// <inheritdoc/>
        protected override async Task OnInitializedAsync()
        {
            // Attachments are loaded before the base initialization, so this component's first
            // completed lifecycle already has the service's list.
            await FetchAttachments();

            await base.OnInitializedAsync();
        }

        /// <summary>
        /// Fetch the attachments again when they have changed.
        /// </summary>
        protected async Task AttachmentsChanged()
        {
            // The changed AttachmentModel the children pass is not used; the whole list is
            // reloaded from the service so count and carousel match what the service holds.
            await FetchAttachments();
        }

        /// <summary>
        /// Method to fetch the attachments.
        /// </summary>
        /// <returns></returns>
        private async Task FetchAttachments()
        {
            // The list is keyed by both user and case card, so each damaged object's card sees
            // only its own temporary attachments; ToList gives a new list, which the carousel
            // receives as a new reference.
            _attachments = (await _attachmentService.GetTemporaryAttachmentsAsync(UserId, CaseCard.CaseCardId)).ToList();
            // Requests a re-render so the heading count and the carousel reflect the list just
            // fetched.
            StateHasChanged();
        }

        /// <summary>
        /// Renders the attachment count, the upload area and the attachment carousel.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column gap-2 px-3 pb-3 pt-2");
            builder.OpenElement(2, "h5");
            builder.AddAttribute(3, "class", "mb-2");
            builder.AddContent(4, "Bilag (");
            builder.AddContent(5, _attachments.Count);
            builder.AddContent(6, ")");
            builder.CloseElement();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "row mx-3 attachment-area");
            // Descendants that read the cascading value named "ModificationEnabled" receive true
            // here, so the upload and carousel inside this block are given editing enabled.
            builder.OpenComponent<CascadingValue<bool>>(9);
            builder.AddComponentParameter(10, "Value", true);
            builder.AddComponentParameter(11, "Name", "ModificationEnabled");
            builder.AddComponentParameter(12, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(13, "div");
                content.AddAttribute(14, "class", "col-md-1 d-flex align-items-center justify-content-center p-0");
                content.OpenComponent<SytenexDragDropFileUpload>(15);
                content.AddComponentParameter(16, "UserId", (Guid?)UserId);
                content.AddComponentParameter(17, "CaseCardId", CaseCard.CaseCardId);
                // Upload notifications go through the same refetch path as carousel changes.
                content.AddComponentParameter(18, "OnAttachmentsChanged", EventCallback.Factory.Create<AttachmentModel>(this, AttachmentsChanged));
                content.CloseComponent();
                content.CloseElement();

                // The carousel is rendered only when at least one attachment exists; with zero
                // attachments only the upload area shows.
                if (_attachments.Count != 0)
                {
                    content.OpenElement(19, "div");
                    content.AddAttribute(20, "class", "col-md-11");
                    content.OpenComponent<SytenexAttachmentsCarousel>(21);
                    content.AddComponentParameter(22, "Attachments", _attachments);
                    content.AddComponentParameter(23, "OnAttachmentsChanged", EventCallback.Factory.Create<AttachmentModel>(this, AttachmentsChanged));
                    // Keying the carousel on the case card object keeps one carousel instance per
                    // card across re-renders.
                    content.SetKey(CaseCard);
                    content.CloseComponent();
                    content.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
        #endregion
    }
}
