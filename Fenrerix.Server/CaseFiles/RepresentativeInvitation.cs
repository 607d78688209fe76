using System.Security.Cryptography;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Mail;

namespace Fenrerix.Server.CaseFiles;

/// <summary>
/// The e-mail that invites a representative of the injured party: a link to the case's page
/// <c>/sager/{n}/repraesentant?token=…</c>, where the signed-in invitee accepts before the link expires.
/// </summary>
public static class RepresentativeInvitation
{
    public static readonly TimeSpan Validity = TimeSpan.FromDays(14);

    /// <summary>A new link for the card, valid for <see cref="Validity"/>; the old one no longer works.</summary>
    public static void NewToken(RepresentativeCaseCard card)
    {
        card.EmailInvitationToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        card.EmailInvitationTokenExpiryTime = DateTimeOffset.Now.Add(Validity);
        card.EmailInvitationStatus = EmailInvitationStatusType.Sent;
    }

    /// <summary>E-mails the card's link to its address; a failed sending is kept as the card's status.</summary>
    public static async Task SendAsync(HttpContext context, string caseFileNumber, RepresentativeCaseCard card)
    {
        var request = context.Request;
        var link = $"{request.Scheme}://{request.Host}{request.PathBase}/sager/{Uri.EscapeDataString(caseFileNumber)}/repraesentant"
                   + $"?token={Uri.EscapeDataString(card.EmailInvitationToken)}";
        var body = $"""
            Du er inviteret som repræsentant for skadelidte i sag {caseFileNumber} i Fenrerix.
            Som repræsentant får du samme adgang til sagen som skadelidte.

            Log ind og tag imod invitationen her:
            {link}

            Linket virker til {card.EmailInvitationTokenExpiryTime:dd-MM-yyyy 'kl.' HH:mm}.
            """;
        try
        {
            await context.RequestServices.GetRequiredService<IEmailSender>()
                .SendAsync(card.Email, $"Invitation som repræsentant i sag {caseFileNumber}", body);
            card.EmailInvitationStatus = EmailInvitationStatusType.Sent;
        }
        catch (Exception exception)
        {
            context.RequestServices.GetRequiredService<ILogger<RepresentativeCaseCard>>()
                .LogError(exception, "The representative invitation {CaseCardId} could not be e-mailed", card.CaseCardId);
            card.EmailInvitationStatus = EmailInvitationStatusType.Failed;
        }
    }
}
