// Stands in for the e-mail service (SMTP), which cannot be reached here:
// registers the outbox sender over the folder in the setting "Mail:OutboxFolder" (relative to the content root).
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Fenrerix.Mail;

public static class OutboxEmailServiceCollectionExtensions
{
    public const string OutboxFolderSetting = "Mail:OutboxFolder";

    public static IServiceCollection AddOutboxEmail(this IServiceCollection services, IConfiguration configuration)
        => services.AddSingleton<IEmailSender>(provider => new OutboxEmailSender(
            Path.Combine(provider.GetRequiredService<IHostEnvironment>().ContentRootPath, configuration[OutboxFolderSetting] ?? "outbox")));
}
