/*
 * A drop zone and multi-file picker that validates each chosen file against the injected
 * attachment configuration and uploads accepted files through IAttachmentService. Failures collect
 * in _rejectedFiles as file name to message. The next render shows them in an error modal and
 * starts a fresh dictionary. While UploadFiles runs, _uploading swaps the label for a spinner and
 * disables the input.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.IdentityModel.Tokens;
using Fenrerix.Client.Services;
using Fenrerix.Models;
using Fenrerix.Shared;

namespace Fenrerix.Client.Shared.Attachments;

public class SytenexDragDropFileUpload : ComponentBase
{
    [Parameter]
    public Guid? CaseFileId { get; set; }

    [Parameter]
    public Guid CaseCardId { get; set; }

    [Parameter]
    public Guid? UserId { get; set; }

    [Inject]
    public AttachmentConfigurationInfo? AttachmentConfigurationInfo { get; set; }

    [Parameter]
    public EventCallback<AttachmentModel> OnAttachmentsChanged { get; set; }

    [Inject]
    private IAttachmentService? _attachmentService { get; set; }

    [Inject]
    public IModalService? ModalService { get; set; }

    private string _dropClass = "";
    private bool _uploading;

    /// <summary>
    /// Maps each rejected file name to its message for the current batch. The dictionary is
    /// replaced on each upload and after the error modal opens.
    /// </summary>
    private IDictionary<string, string> _rejectedFiles = new Dictionary<string, string>();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dropcontainer");
        // The browser fires drop only where the dragover default is prevented, so this inline
        // handler lets the zone accept dropped files.
        builder.AddAttribute(2, "ondragover", "event.preventDefault();");
        builder.AddAttribute(3, "ondragenter", EventCallback.Factory.Create<DragEventArgs>(this, HandleDragEnter));
        builder.AddAttribute(4, "ondragleave", EventCallback.Factory.Create<DragEventArgs>(this, HandleDragLeave));
        // A drop ends the hover, so it clears the highlight in the same way as a drag leave.
        builder.AddAttribute(5, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, HandleDragLeave));

        // The two branches use separate sequence numbers, so the diff treats the spinner and the
        // idle label as different elements.
        if (_uploading)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "labelcontainer " + _dropClass);
            builder.AddAttribute(8, "aria-label", "upload knap");
            builder.AddMarkupContent(9,
                "<span class=\"uploadlabel\"><div class=\"spinner-border\" role=\"status\"><span class=\"sr-only\">Uploader...</span></div></span>\r\n            ");
            builder.AddMarkupContent(10, "<a class=\"uploadtext\">Uploader...</a>");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "labelcontainer " + _dropClass);
            builder.AddAttribute(13, "aria-label", "upload knap");
            builder.AddMarkupContent(14,
                "<span class=\"uploadlabel\"><i class=\"fa-regular fa-arrow-up-from-bracket\"></i></span>\r\n            ");
            builder.AddMarkupContent(15, "<a class=\"uploadtext\">Upload fil</a>");
            builder.CloseElement();
        }

        builder.OpenComponent<InputFile>(16);
        builder.AddComponentParameter(17, "class", "inputfile");
        builder.AddComponentParameter(18, "disabled", _uploading);
        builder.AddComponentParameter(19, "multiple", true);
        builder.AddComponentParameter(20, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, UploadFiles));
        builder.AddComponentParameter(21, "aria-label", "fil upload");
        // Limits the picker to the permitted extension keys. IsValidFileExtension checks these
        // keys again, because accept is only a hint to the file dialog.
        builder.AddComponentParameter(22, "accept", string.Join(", ", AttachmentConfigurationInfo!.PermittedExtensions.Keys));
        builder.CloseComponent();
        builder.CloseElement();

        // Showing the modal resets _rejectedFiles, so later renders do not reopen it.
        if (!IListExtensions.IsNullOrEmpty(_rejectedFiles))
        {
            ShowUploadErrorModal();
        }
    }

    /// <summary>
    /// Blazor re-renders after the synchronous start of this handler and again when it completes.
    /// The spinner therefore shows during uploads, and the error modal appears afterwards.
    /// </summary>
    private async Task UploadFiles(InputFileChangeEventArgs arg)
    {
        _uploading = true;
        _rejectedFiles = new Dictionary<string, string>();

        // More than 50 files rejects the whole batch before GetMultipleFiles is called, since that
        // method throws above its limit. The parent is not notified in this case.
        if (arg.FileCount > 50)
        {
            _rejectedFiles.Add($"{arg.FileCount} filer", "Der kan højst uploades 50 filer ad gangen");
            _uploading = false;
            return;
        }

        foreach (var file in arg.GetMultipleFiles(50))
        {
            var trustedFileName = GetTrustedFileName(file.Name);

            // Checks run in the order size, extension, name, so each file gets at most one
            // message. A MaxAllowedSize of 10485760 bytes is reported as 10 MB.
            if (file.Size > AttachmentConfigurationInfo!.MaxAllowedSize)
            {
                _rejectedFiles.Add(file.Name ?? "",
                    $"Filen er for stor. Den må maximum have en størrelse på {AttachmentConfigurationInfo.MaxAllowedSize / 1024 / 1024} MB");
            }
            else if (!IsValidFileExtension(file.Name, out var extension))
            {
                _rejectedFiles.Add(file.Name ?? "", "Filens format understøttes ikke");
            }
            else if (string.IsNullOrEmpty(trustedFileName))
            {
                // The cleaned name is only tested for emptiness; the upload still sends the
                // original file.
                _rejectedFiles.Add(file.Name ?? "", "Filens navn er ikke gyldigt. Navnet skal indeholde mindst ét gyldigt tegn");
            }
            else
            {
                await AttemptUpload(file);
            }
        }

        // This runs even when every file was rejected, so the parent reloads after any batch of 50
        // or fewer.
        await OnAttachmentsChanged.InvokeAsync();
        _uploading = false;
    }

    private bool IsValidFileExtension(string fileName, out string extension)
    {
        // Lower-casing lets "PHOTO.PNG" match a ".png" key. A name without an extension gives an
        // empty string and is rejected.
        extension = Path.GetExtension(fileName).ToLowerInvariant();

        if (string.IsNullOrEmpty(extension) ||
            !AttachmentConfigurationInfo!.PermittedExtensions.ContainsKey(extension))
        {
            return false;
        }

        return true;
    }

    private string GetTrustedFileName(string fileName)
    {
        var invalidChars = Path.GetInvalidFileNameChars();

        // Drops the extension and any invalid file-name characters. For example, ".png" leaves an
        // empty string, which UploadFiles rejects.
        return string.Join("", Path.GetFileNameWithoutExtension(fileName).Split(invalidChars));
    }

    private void HandleDragEnter()
    {
        _dropClass = "dragging";
    }

    private void HandleDragLeave()
    {
        _dropClass = "";
    }

    protected void ShowUploadErrorModal()
    {
        var modalOptions = new ModalOptions();
        var parameters = new ModalParameters();
        parameters.Add(nameof(SytenexUploadErrorModal.RejectedFiles), _rejectedFiles);
        ModalService!.Show<SytenexUploadErrorModal>("", parameters, options: modalOptions);
        _rejectedFiles = new Dictionary<string, string>();
    }

    /// <summary>
    /// A case-file id takes precedence and gives a saved upload; a user id alone gives a temporary
    /// upload. When neither id is set, or the service throws, the file is recorded as rejected and
    /// the batch continues.
    /// </summary>
    private async Task AttemptUpload(IBrowserFile file)
    {
        try
        {
            if (CaseFileId.HasValue)
            {
                await _attachmentService!.UploadAsync(CaseFileId.Value, CaseCardId, file);
                return;
            }

            if (UserId.HasValue)
            {
                await _attachmentService!.UploadTemporaryAsync(UserId.Value, CaseCardId, file);
                return;
            }

            _rejectedFiles.Add(file.Name ?? "", "Filen kunne ikke uploades, da der manglede informationer om sagen eller brugeren");
        }
        catch (Exception ex)
        {
            _rejectedFiles.Add(file.Name ?? "", $"Noget gik galt under upload: {ex.Message}");
        }
    }
}
