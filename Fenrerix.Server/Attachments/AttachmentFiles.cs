namespace Fenrerix.Server.Attachments;

/// <summary>
/// The uploaded files, one per attachment id, in the folder named by the setting <c>Attachments:Folder</c>
/// (relative to the server's content root; created at start). A temporary attachment keeps its file when it is moved
/// onto a case card, since it keeps its id.
/// </summary>
public class AttachmentFiles
{
    public AttachmentFiles(string folder)
    {
        Folder = Path.GetFullPath(folder);
        Directory.CreateDirectory(Folder);
    }

    public string Folder { get; }

    public string PathOf(Guid attachmentId) => Path.Combine(Folder, attachmentId.ToString("N"));

    public bool Exists(Guid attachmentId) => File.Exists(PathOf(attachmentId));

    public async Task SaveAsync(Guid attachmentId, Stream content, CancellationToken cancellationToken)
    {
        await using var file = new FileStream(PathOf(attachmentId), FileMode.CreateNew, FileAccess.Write);
        await content.CopyToAsync(file, cancellationToken);
    }

    public void Delete(Guid attachmentId) => File.Delete(PathOf(attachmentId));
}
