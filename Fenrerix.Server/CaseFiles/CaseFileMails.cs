using Fenrerix.Client.Shared;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Mail;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace Fenrerix.Server.CaseFiles;

/// <summary>
/// The mails of a case file: the receipt for a filed claim to the e-mail given in the claim, and each notification to the
/// user's profile e-mail, unless the user has turned e-mail notifications off on Min side. A mail that cannot be sent is
/// logged; the request goes on. A link in a mail sent outside a request, as by the scheduled accounting run, is on the
/// address the server listens on.
/// </summary>
public class CaseFileMails(IEmailSender sender, IHttpContextAccessor httpContextAccessor, IServer server, ILogger<CaseFileMails> logger)
{
    public Task SendReceiptAsync(CaseFile caseFile, string? insuranceCompany)
        => SendAsync(caseFile.InjuredPartyCaseCard?.Email, $"Kvittering for anmeldelse af sag {caseFile.CaseFileNumber}", $"""
            Vi har modtaget din anmeldelse. Sagen har sagsnummer {caseFile.CaseFileNumber}.
            Sagen behandles af {insuranceCompany}.

            Du kan følge sagen i Fenrerix her:
            {Link($"sager/{caseFile.CaseFileNumber}")}
            """);

    /// <summary>The notification's text and a link to the page it points at, as the client's notification list links it.</summary>
    public Task SendNotificationAsync(User user, CaseFile caseFile, string text, NotificationType? type, Guid? entityId)
    {
        if (user.DisableEmailNotifications)
            return Task.CompletedTask;
        var page = NotificationTypeResolver.GetPage(type);
        var id = entityId.HasValue && page != "overblik" ? $"/{entityId}" : "";
        return SendAsync(user.Email, $"Ny notifikation i sag {caseFile.CaseFileNumber}", $"""
            {text}

            {Link($"sager/{caseFile.CaseFileNumber}/{page}{id}".TrimEnd('/'))}
            """);
    }

    private string Link(string path)
        => httpContextAccessor.HttpContext?.Request is { } request ? $"{request.Scheme}://{request.Host}{request.PathBase}/{path}"
            : $"{server.Features.Get<IServerAddressesFeature>()?.Addresses.FirstOrDefault()}/{path}";

    private async Task SendAsync(string? to, string subject, string body)
    {
        if (string.IsNullOrWhiteSpace(to))
            return;
        try
        {
            await sender.SendAsync(to, subject, body);
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "The mail \"{Subject}\" could not be sent", subject);
        }
    }
}
