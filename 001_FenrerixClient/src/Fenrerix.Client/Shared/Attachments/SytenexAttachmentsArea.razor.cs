/*
 * Shows the attachment section of a case card: a heading with the attachment count, an upload area
 * when modification is allowed, and a carousel when there is at least one attachment. The list is
 * loaded once on initialisation and reloaded whenever the upload area or the carousel reports a
 * change. When a TemporalAsOf value is cascaded in, the list comes from a point-in-time query and
 * modification is switched off. ModificationEnabled is passed to all descendants as a named
 * cascading value.
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Services;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.Shared.Attachments;

public class SytenexAttachmentsArea : ComponentBase
{
    #pragma warning disable 1998
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
        __builder.AddMarkupContent(0, "<hr class=\"my-2 mx-3\" b-7bp4ka1urf>\r\n");
        __builder.OpenElement(1, "div");
        __builder.AddAttribute(2, "class", "d-flex flex-column gap-2 p-3");
        __builder.AddAttribute(3, "b-7bp4ka1urf");
        __builder.OpenElement(4, "h6");
        __builder.AddAttribute(5, "class", "mb-2");
        __builder.AddAttribute(6, "b-7bp4ka1urf");
        __builder.AddMarkupContent(7, "\r\n        Bilag (");
        // Shows the count from the last fetch, which is 0 until the first load completes.
        __builder.AddContent(8, _attachments.Count);
        __builder.AddMarkupContent(9, ")\r\n    ");
        __builder.CloseElement();
        __builder.AddMarkupContent(10, "\r\n    ");
        __builder.OpenElement(11, "div");
        __builder.AddAttribute(12, "class", "row mx-3 attachment-area");
        __builder.AddAttribute(13, "b-7bp4ka1urf");
        // The cascade is named, so descendants receive it only through a cascading parameter that
        // asks for the name "ModificationEnabled".
        __builder.OpenComponent<CascadingValue<bool>>(14);
        __builder.AddComponentParameter(15, "Value", ModificationEnabled);
        __builder.AddComponentParameter(16, "Name", "ModificationEnabled");
        __builder.AddComponentParameter(17, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            if (ModificationEnabled) {
            __builder2.OpenElement(18, "div");
            __builder2.AddAttribute(19, "class", "col-md-1 d-flex align-items-center justify-content-center p-0");
            __builder2.AddAttribute(20, "b-7bp4ka1urf");
            __builder2.OpenComponent<SytenexDragDropFileUpload>(21);
            __builder2.AddComponentParameter(22, "CaseFileId", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Guid?>(CaseFileId));
            __builder2.AddComponentParameter(23, "CaseCardId", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Guid>(CaseCard.CaseCardId));
            // Both children report changes through AttachmentsChanged. The attachment passed with
            // the callback is not used, and the whole list is fetched again.
            __builder2.AddComponentParameter(24, "OnAttachmentsChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Fenrerix.Models.AttachmentModel>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Fenrerix.Models.AttachmentModel>((object)this, new global::System.Func<Task>(AttachmentsChanged))));
            __builder2.CloseComponent();
            __builder2.CloseElement();
            }
            // The carousel is rendered only when there is at least one attachment, so it never
            // receives an empty list from here.
            if (_attachments.Count != 0) {
            __builder2.OpenElement(25, "div");
            __builder2.AddAttribute(26, "class", ModificationEnabled ? "col-md-11" : "");
            __builder2.AddAttribute(27, "b-7bp4ka1urf");
            __builder2.OpenComponent<SytenexAttachmentsCarousel>(28);
            __builder2.AddComponentParameter(29, "Attachments", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IList<Fenrerix.Models.AttachmentModel>>(_attachments));
            __builder2.AddComponentParameter(30, "OnAttachmentsChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Fenrerix.Models.AttachmentModel>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Fenrerix.Models.AttachmentModel>((object)this, new global::System.Func<Task>(AttachmentsChanged))));
            __builder2.CloseComponent();
            __builder2.CloseElement();
            }
        }
        ));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
    }
    #pragma warning restore 1998
    
    [Parameter, EditorRequired]
    public CaseCardModel CaseCard { get; set; }
    
    [Parameter, EditorRequired]
    public Guid CaseFileId { get; set; }

    [Parameter]
    public bool DisableModification { get; set; }
    
    [Parameter]
    public bool EnableModificationAfterCaseClosed { get; set; }
    
    [Inject]
    private IAttachmentService _attachmentService { get; set; }

    private IList<AttachmentModel> _attachments = new List<AttachmentModel>();

    /// <summary>
    /// A card counts as historic exactly when an as-of value has been cascaded in.
    /// </summary>
    public bool IsHistoricCard => TemporalAsOf != null;
    
    [CascadingParameter(Name = "TemporalAsOf")]
    public long? TemporalAsOf { get; set; }

    /// <summary>
    /// All four conditions must hold. For example, a permitted user on a current card of a closed
    /// case gets false unless EnableModificationAfterCaseClosed is true. CaseFile must be cascaded,
    /// since CaseClosed is read on every render.
    /// </summary>
    public bool ModificationEnabled
        => CaseCard.UserIsAllowedToModify 
           && !IsHistoricCard && (!CaseFile.CaseClosed || EnableModificationAfterCaseClosed) && !DisableModification;
    
    [CascadingParameter]
    public CaseFileModel CaseFile { get; set; }

    /// <summary>
    /// Runs only once, so later changes to CaseCard, CaseFileId or TemporalAsOf do not reload the
    /// list until AttachmentsChanged is called.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await FetchAttachments();
        await base.OnInitializedAsync();
    }

    protected async Task AttachmentsChanged()
    {
        await FetchAttachments();
    }

    /// <summary>
    /// Chooses the as-of query for historic cards and the current list otherwise. Either way the
    /// result replaces _attachments with a new list, so the carousel receives a different instance
    /// after each fetch.
    /// </summary>
    private async Task FetchAttachments()
    {
        if (IsHistoricCard)
        {
            // The null-forgiving cast is backed by the IsHistoricCard check above, which is true
            // only when TemporalAsOf has a value.
            var attachments = await _attachmentService.GetAttachmentsTemporalAsOf(CaseFileId, CaseCard.CaseCardId, (long)TemporalAsOf!);
            _attachments = attachments.ToList();
        }
        else
        {
            var attachments = await _attachmentService.GetAttachmentsAsync(CaseFileId, CaseCard.CaseCardId);
            _attachments = attachments.ToList();
        }
    }
}
