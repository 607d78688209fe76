/*
 * Configures and runs the web host: it registers the data, domain, case file, mail, attachment and
 * accounting services and cookie authentication, then builds the app. Before serving, a scope
 * applies seed data with the administrator named in configuration. The pipeline serves the
 * client's static files, authenticates and authorizes, and maps the controllers and the address
 * and sign-in endpoints. It answers unknown api paths with 404 and sends other unmatched paths to
 * index.html.
 */
using Fenrerix.Dawa;
using Fenrerix.Domain;
using Fenrerix.Mail;
using Fenrerix.Server;
using Fenrerix.Server.Accounting;
using Fenrerix.Server.Attachments;
using Fenrerix.Server.Authentication;
using Fenrerix.Server.CaseFiles;
using Fenrerix.Server.Controllers;
using Fenrerix.Server.Data;
using Fenrerix.Shared;
using Fenrerix.SignIn;
using Microsoft.AspNetCore.Authentication.Cookies;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();
var services = builder.Services;

services.AddControllers(options =>
{
    options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true;
    options.Filters.Add(new ReadableModelErrorsAttribute());
});
services.AddFenrerixData(builder.Configuration.GetConnectionString("Fenrerix")!);
services.AddFenrerixDomain();
services.AddScoped<IDomainEventHandler, DomainEventHandler>();
services.AddScoped<ICaseFileRepository, CaseFileRepository>();
services.AddScoped<ICaseFileService, CaseFileService>();
services.AddScoped<CaseFileMails>();
services.AddScoped<ICurrentUserTransaction, CurrentUserTransaction>();
services.AddOutboxEmail(builder.Configuration);
// Without an "Attachments" section a default-constructed configuration is registered, so the
// singleton is never null.
services.AddSingleton(builder.Configuration.GetSection("Attachments").Get<AttachmentConfigurationInfo>() ?? new());
builder.AddFenrerixAttachments();
services.AddHostedService<AccountingBatchSchedule>();

services.AddHttpContextAccessor();
services.AddScoped<CurrentUser>();
// ICurrentUser resolves to the same scoped CurrentUser, so both see one instance per request.
services.AddScoped<ICurrentUser>(provider => provider.GetRequiredService<CurrentUser>());
services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme)
    .AddCookie(options =>
    {
        options.Cookie.Name = "fenrerix";
        options.ExpireTimeSpan = Session.SessionLength;
        // Instead of redirecting to a login or access-denied page, the cookie handler answers with
        // a bare 401 or 403 and a short message.
        options.Events.OnRedirectToLogin = context => WriteStatus(context.Response, StatusCodes.Status401Unauthorized, "Du skal være logget ind.");
        options.Events.OnRedirectToAccessDenied = context => WriteStatus(context.Response, StatusCodes.Status403Forbidden, "Du har ikke adgang.");
    });
services.AddAuthorization();

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    var administrator = app.Configuration.GetSection("Administrator");
    SeedData.Apply(scope.ServiceProvider.GetRequiredService<FenrerixDbContext>(),
        Session.ProfessionalUserKey(administrator["Cvr"]!, administrator["Name"]!), administrator["Name"]!);
}

app.UseBlazorFrameworkFiles();
app.UseStaticFiles();
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
app.MapDawaStandIn();
// Unmatched api paths get 404 here rather than falling through to index.html.
app.Map("api/{**rest}", () => Results.NotFound());
app.MapSignInStandIn(app.Configuration["SignIn:Url"]!, "/Authentication/SignedIn");
app.MapFallbackToFile("index.html");

app.Run();

static Task WriteStatus(HttpResponse response, int statusCode, string message)
{
    response.StatusCode = statusCode;
    return response.WriteAsync(message);
}

public partial class Program;
