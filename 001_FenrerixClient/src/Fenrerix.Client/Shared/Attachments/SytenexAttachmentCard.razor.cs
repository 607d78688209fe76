/*
 * Renders one attachment as a FluentCard in a carousel, showing its thumbnail and its file name
 * with extension. Hovering the card flips _showButtons, which makes BuildCardContent add a
 * download link and, when ModifyEnabled is set, a delete button. Deleting goes through
 * IAttachmentService, choosing the temporary or the stored endpoint by Attachment.IsTemporary, and
 * then raises ReloadAttachments so the parent can refetch its list.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Fast.Components.FluentUI;
using Fenrerix.Client.Services;
using Fenrerix.Domain.Core;
using Fenrerix.Models;

namespace Fenrerix.Client.Shared.Attachments;

/// <summary>
/// Displays <see cref="AttachmentModel"/> as a card for a carousel
/// </summary>
public class SytenexAttachmentCard : ComponentBase
{
    #region Parameters

    /// <summary>
    /// The <see cref="AttachmentModel"/> to display
    /// </summary>
    [Parameter, EditorRequired]
    public AttachmentModel Attachment { get; set; } = null!;

    /// <summary>
    /// Gates only the delete button; the download link appears on hover either way.
    /// </summary>
    [Parameter]
    public bool ModifyEnabled { get; set; }

    [Parameter]
    public EventCallback OnClick { get; set; }

    /// <summary>
    /// Raised after the delete call completes so the owner can refresh its list; the card does not
    /// remove itself.
    /// </summary>
    [Parameter]
    public EventCallback ReloadAttachments { get; set; }

    #endregion
    
    #region Properties

    [Inject]
    IAttachmentService AttachmentService { get; set; } = null!;

    /// <summary>
    /// True while the pointer is over the card, as driven by the mouseenter and mouseleave handlers
    /// through ToggleButtons.
    /// </summary>
    private bool _showButtons;

    #endregion

    #region Methods

    /// <summary>
    /// Flips the flag instead of setting it, so it relies on enter and leave events arriving in
    /// pairs.
    /// </summary>
    private void ToggleButtons() => _showButtons = !_showButtons;

    /// <summary>
    /// Temporary attachments are addressed by user and case card, stored ones by case file and case
    /// card; for temporary ones UserId must have a value, since .Value is read unconditionally.
    /// </summary>
    private string DownloadUrl => Attachment.IsTemporary ? $"api/Attachments/temp/{Attachment.UserId!.Value}/{Attachment.CaseCardId}/{Attachment.AttachmentId}" : $"api/Attachments/{Attachment.CaseFileId}/{Attachment.CaseCardId}/{Attachment.AttachmentId}";

    private async Task OnDeleteClickedAsync()
    {
        if (Attachment is not null)
        {
            // Picks the delete endpoint that matches the ids DownloadUrl uses for the same kind of
            // attachment.
            if (Attachment.IsTemporary)
            {
                await AttachmentService.DeleteTemporaryAsync(Attachment.UserId!.Value, Attachment.CaseCardId,
                    Attachment.AttachmentId);
            }
            else
            {
                await AttachmentService.DeleteAsync(Attachment.CaseFileId, Attachment.CaseCardId, Attachment.AttachmentId);
            }

            // Reached only if the delete call returns without throwing.
            await ReloadAttachments.InvokeAsync();
        }
    }

    private void BuildCardContent(RenderTreeBuilder builder)
    {
        if (_showButtons)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "button-container");

            builder.OpenElement(2, "a");
            builder.AddAttribute(3, "href", DownloadUrl);
            builder.AddAttribute(4, "download");
            // A missing physical file appends the disabled class; the href is still set.
            builder.AddAttribute(5, "class", "btn btn-primary " + (Attachment.PhysicalFileExists ? "" : "disabled"));
            builder.AddAttribute(6, "data-bs-toggle", "tooltip");
            builder.AddAttribute(7, "data-bs-placement", "top");
            builder.AddAttribute(8, "title", "Hent fil");
            builder.AddMarkupContent(9, "<i class=\"fa-duotone fa-download fa-xs\"></i>");
            builder.CloseElement();

            if (ModifyEnabled)
            {
                builder.OpenElement(10, "button");
                builder.AddAttribute(11, "class", "btn btn-secondary");
                builder.AddAttribute(12, "data-bs-toggle", "tooltip");
                builder.AddAttribute(13, "data-bs-placement", "top");
                builder.AddAttribute(14, "title", "Slet fil");
                // The callback is bound to this component, so the card re-renders after the delete
                // task completes.
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDeleteClickedAsync));
                builder.AddMarkupContent(16, "<i class=\"fa-duotone fa-trash-can fa-xs\"></i>");
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.OpenElement(17, "div");
        // Card-body clicks go to OnClick; the hover buttons sit outside this div, so clicking them
        // does not raise it.
        builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        builder.AddAttribute(19, "class", "card-contents");

        builder.OpenComponent<SytenexThumbnail>(20);
        builder.AddComponentParameter(21, "Attachment", Attachment);
        builder.CloseComponent();
        builder.AddMarkupContent(22, "\n");

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "card-body");
        builder.OpenElement(25, "span");
        builder.AddContent(26, Attachment.FileName + Attachment.Extension);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    #endregion

    #region Overrides

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentCard>(0);
        builder.AddComponentParameter(1, "class", "attachment-card");
        builder.AddComponentParameter(2, "data-bs-toggle", "tooltip");
        builder.AddComponentParameter(3, "data-bs-placement", "top");
        builder.AddComponentParameter(4, "title", Attachment?.FileName);
        // Both mouse events call the same toggle, which turns the buttons on as the pointer enters
        // and off as it leaves.
        builder.AddComponentParameter(5, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleButtons));
        builder.AddComponentParameter(6, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleButtons));
        // The content is a RenderFragment pointing at BuildCardContent, so it is rebuilt with the
        // current _showButtons each time the card renders.
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)BuildCardContent);
        builder.CloseComponent();
    }

    #endregion
}
