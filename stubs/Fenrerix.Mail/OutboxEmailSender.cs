// Stands in for the e-mail service (SMTP), which cannot be reached here:
// each mail becomes a readable text file (To, Subject, a blank line, the body) in the outbox folder.
using System.Text;

namespace Fenrerix.Mail;

/// <summary>
/// Writes each mail as a text file named after the time it was sent and its recipient into <see cref="Folder"/>.
/// </summary>
public sealed class OutboxEmailSender(string folder) : IEmailSender
{
    public string Folder { get; } = Path.GetFullPath(folder);

    public async Task SendAsync(string to, string subject, string body)
    {
        Directory.CreateDirectory(Folder);
        var safeTo = string.Concat(to.Select(c => char.IsLetterOrDigit(c) || c is '.' or '-' or '_' or '@' ? c : '_'));
        var path = Path.Combine(Folder, $"{DateTimeOffset.UtcNow:yyyyMMdd-HHmmss-fff}-{safeTo}-{Guid.NewGuid():N}.txt");
        var text = new StringBuilder()
            .Append("To: ").AppendLine(to)
            .Append("Subject: ").AppendLine(subject)
            .Append("Date: ").AppendLine(DateTimeOffset.Now.ToString("R"))
            .AppendLine()
            .AppendLine(body)
            .ToString();
        // Unlike an SMTP server, an invalid recipient address is never rejected here.
        await File.WriteAllTextAsync(path, text, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false));
    }
}
