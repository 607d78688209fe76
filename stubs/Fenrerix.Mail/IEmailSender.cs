// Stands in for the e-mail service (SMTP), which cannot be reached here:
// what the server sends mail through; the stand-in's implementation writes each mail into an outbox folder.
namespace Fenrerix.Mail;

/// <summary>
/// Sends one plain-text e-mail.
/// </summary>
public interface IEmailSender
{
    Task SendAsync(string to, string subject, string body);
}
