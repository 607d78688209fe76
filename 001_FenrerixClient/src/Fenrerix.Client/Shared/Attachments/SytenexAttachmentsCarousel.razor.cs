/*
 * Shows attachments as a horizontally scrolling row of cards sorted by file name; clicking a card
 * opens a modal positioned on that attachment. The sorted list replaces the Attachments parameter
 * before rendering, so each card's index matches the list the modal receives. OnAttachmentsChanged
 * is raised when a card asks for a reload, or when the modal closes without being cancelled.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Fast.Components.FluentUI;
using Fenrerix.Models;
using Fenrerix.Shared;

namespace Fenrerix.Client.Shared.Attachments;

public class SytenexAttachmentsCarousel : ComponentBase
{
    [Parameter]
    public IList<AttachmentModel> Attachments { get; set; } = new List<AttachmentModel>();

    [Parameter]
    public Guid? CaseCardId { get; set; }

    [CascadingParameter(Name = "ModificationEnabled")]
    public bool ModifyEnabled { get; set; }

    [Parameter]
    public EventCallback<AttachmentModel> OnAttachmentsChanged { get; set; }

    [CascadingParameter]
    public AttachmentConfigurationInfo? AttachmentConfigurationInfo { get; set; }

    [Inject]
    public IModalService? ModalService { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mx-3");
        builder.OpenComponent<FluentHorizontalScroll>(2);
        builder.AddComponentParameter(3, "class", "both-gradient w-100");
        builder.AddComponentParameter(4, "Speed", 2000);
        builder.AddComponentParameter(5, "Easing", ScrollEasing.EaseInOut);
        // Each attachment is paired with its position in the sorted list. Because the foreach
        // variable is fresh on each iteration, every OnClick lambda keeps its own index.
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(childBuilder =>
        {
            foreach (var item in Attachments.Select((value, i) => new { i, value }))
            {
                childBuilder.OpenElement(7, "div");
                childBuilder.AddAttribute(8, "tabindex", "0");
                childBuilder.AddAttribute(9, "aria-label", "fil " + item.value.FileName);
                childBuilder.OpenComponent<SytenexAttachmentCard>(10);
                childBuilder.AddComponentParameter(11, "Attachment", item.value);
                childBuilder.AddComponentParameter(12, "ModifyEnabled", ModifyEnabled);
                childBuilder.AddComponentParameter(13, "OnClick",
                    EventCallback.Factory.Create(this, () => ShowAttachmentModal(item.i)));
                childBuilder.AddComponentParameter(14, "ReloadAttachments",
                    EventCallback.Factory.Create(this, () => OnAttachmentsChanged.InvokeAsync()));
                childBuilder.CloseComponent();
                childBuilder.CloseElement();
            }
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    protected override Task OnParametersSetAsync()
    {
        // ToList builds a new list, so the parent's collection keeps its own order. The sort
        // repeats on every parameter set, keeping indices in step with new data.
        Attachments = Attachments.OrderBy(x => x.FileName, new NumberPrefixedFileNamesComparer()).ToList();

        return base.OnParametersSetAsync();
    }

    /// <summary>
    /// Passes the whole sorted list and the clicked index to the modal and waits for it to close.
    /// The parent is notified only when the result is not cancelled.
    /// </summary>
    protected async Task ShowAttachmentModal(int attachmentNumber)
    {
        var modalOptions = new ModalOptions();
        var parameters = new ModalParameters();
        parameters.Add(nameof(SytenexAttachmentModal.Attachments), Attachments);
        parameters.Add(nameof(SytenexAttachmentModal.AttachmentNumber), attachmentNumber);
        parameters.Add(nameof(SytenexAttachmentModal.ModifyEnabled), ModifyEnabled);

        var formModal = ModalService!.Show<SytenexAttachmentModal>("", parameters, options: modalOptions);
        var modalResult = await formModal.Result;

        if (!modalResult.Cancelled)
        {
            await OnAttachmentsChanged.InvokeAsync();
        }
    }
}
