using Fenrerix.Domain;
using Fenrerix.Server.Data;

namespace Fenrerix.Server.Attachments;

public static class AttachmentServiceCollectionExtensions
{
    /// <summary>
    /// The attachments: their repository, their store, and the folder their files are kept in, named by the setting
    /// <c>Attachments:Folder</c> (relative to the content root; <c>attachments</c> if not set) and created now if missing.
    /// </summary>
    public static WebApplicationBuilder AddFenrerixAttachments(this WebApplicationBuilder builder)
    {
        var folder = Path.Combine(builder.Environment.ContentRootPath, builder.Configuration["Attachments:Folder"] ?? "attachments");
        builder.Services.AddSingleton(new AttachmentFiles(folder));
        builder.Services.AddScoped<AttachmentRepository>();
        builder.Services.AddScoped<IAttachmentRepository>(provider => provider.GetRequiredService<AttachmentRepository>());
        builder.Services.AddScoped<AttachmentStore>();
        return builder;
    }
}
