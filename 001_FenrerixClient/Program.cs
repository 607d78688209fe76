/*
 * Sets up the Blazor WebAssembly client. It fixes Danish culture, mounts the root components and
 * registers HTTP clients, UI libraries, authorization and the API services, then builds and runs
 * the host. One step runs before the container is built: the attachment configuration is fetched
 * from the server with a temporary HttpClient and registered as a singleton, so startup waits on
 * that request. After Build, the authentication service starts checking for the token cookie, and
 * only then does RunAsync begin rendering.
 */
using System.Globalization;
using System.Net.Http.Json;
using Blazored.Modal;
using Blazored.SessionStorage;
using Blazored.Toast;
using BlazorHistory;
using Fenrerix.Client;
using Fenrerix.Client.Infrastructure;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.Policies;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Models.CaseCards.Reports;
using Fenrerix.Server.Controllers;
using Fenrerix.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;

// The default culture and UI culture are set before any component runs, so default date and number
// formatting follows Danish conventions, such as a comma as the decimal separator.
var culture = new CultureInfo("da-DK");
CultureInfo.DefaultThreadCurrentCulture = culture;
CultureInfo.DefaultThreadCurrentUICulture = culture;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
// App renders into the element with id app, and HeadOutlet appends its output after the existing
// head content.
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

// Every client below shares this base address, so relative API paths such as
// api/attachments/configuration resolve against the address the app is served from.
var baseAddress = new Uri(builder.HostEnvironment.BaseAddress);
var services = builder.Services;
// An unnamed HttpClient injected directly into services is created once per scope with the shared
// base address.
services.AddScoped(_ => new HttpClient { BaseAddress = baseAddress });
// Named clients come from IHttpClientFactory, and a consumer must ask for exactly this name to get
// this configuration.
services.AddHttpClient("InstructionsClient", client => client.BaseAddress = baseAddress);
// The configured value is resolved against the app's base address, and when the key is absent the
// app falls back to dawa/ under that base. An absolute address in configuration replaces the base
// entirely.
services.AddHttpClient("DataforsyningenClient",
    client => client.BaseAddress = new Uri(baseAddress, builder.Configuration["DataforsyningenBaseAddress"] ?? "dawa/"));

// A JSON body of null gives a default AttachmentConfigurationInfo instead. A non-success status
// makes GetFromJsonAsync throw, so startup stops there. The temporary client is disposed once the
// instance is registered.
using (var http = new HttpClient { BaseAddress = baseAddress })
    services.AddSingleton(await http.GetFromJsonAsync<AttachmentConfigurationInfo>("api/attachments/configuration")
                          ?? new AttachmentConfigurationInfo());

services.AddBlazoredModal();
services.AddBlazoredSessionStorage();
services.AddBlazorHistory();
services.AddBlazoredToast();

// Authorization checks refer to the policy by the name ProfileComplete. Its requirement succeeds
// only when a registered IAuthorizationHandler, such as ProfileCompleteHandler on the next line,
// marks it as met.
services.AddAuthorizationCore(options =>
    options.AddPolicy("ProfileComplete", policy => policy.AddRequirements(new ProfileCompleteRequirement())));
services.AddScoped<IAuthorizationHandler, ProfileCompleteHandler>();
services.AddScoped<ICookie, Cookie>();
services.AddScoped<IAuthenticationService, AuthenticationService>();
// Replacing the AuthenticationStateProvider makes AuthorizeView and the cascading authentication
// state read the user from FenrerixAuthenticationStateProvider.
services.AddScoped<AuthenticationStateProvider, FenrerixAuthenticationStateProvider>();

// Each API is registered as interface to implementation; note that ICreditorCaseCardController is
// served by CreditorCaseCardService.
services.AddScoped<IAccountingApi, AccountingService>();
services.AddScoped<IAttachmentService, AttachmentService>();
services.AddScoped<ICaseCardCheckItemService, CaseCardCheckItemService>();
services.AddScoped<ICaseFileService, CaseFileService>();
services.AddScoped<IChecklistService, ChecklistService>();
services.AddScoped<IClientStatusMessageService, ClientStatusMessageService>();
services.AddScoped<ICompanyService, CompanyService>();
services.AddScoped<IConversationService, ConversationService>();
services.AddScoped<ICreditorCaseCardController, CreditorCaseCardService>();
services.AddScoped<IDataforsyningenClient, DataforsyningenClient>();
services.AddScoped<IExpenseCategoryService, ExpenseCategoryService>();
services.AddScoped<IFeeRateService, FeeRateService>();
services.AddScoped<IInstructionsService, InstructionsService>();
services.AddScoped<IInsuranceCompanyService, InsuranceCompanyService>();
services.AddScoped<IInvitationService, InvitationService>();
services.AddScoped<ILetterService, LetterService>();
services.AddScoped<ILiveSearchService, LiveSearchService>();
services.AddScoped<ILossEventService, LossEventService>();
services.AddScoped<ILossEventTypeDamageTypeService, LossEventTypeDamageTypeService>();
services.AddScoped<INotificationService, NotificationService>();
services.AddScoped<IOperationAnnouncementService, OperationAnnouncementService>();
services.AddScoped<IRemedyService, RemedyService>();
services.AddScoped<IRepresentativeService, RepresentativeService>();
services.AddScoped<IRoleService, RoleService>();
services.AddScoped<IUserService, UserService>();
// These three are registered by their concrete type, so consumers inject the class itself.
services.AddScoped<ClientStatusMessages>();
services.AddScoped<SearchParametersService>();
services.AddScoped<PendingErrorService>();

// Each case card model type is paired with its own name string, and supporting another card type
// takes one more line here with the model and name kept in step.
services.AddCaseCardCrudApi<AdditionalInformationCaseCardModel>("AdditionalInformation");
services.AddCaseCardCrudApi<AttachmentsCaseCardModel>("Attachments");
services.AddCaseCardCrudApi<CaseCompletionCaseCardModel>("CaseCompletion");
services.AddCaseCardCrudApi<CaseWorkerAssessmentApprovalCaseCardModel>("CaseWorkerAssessmentApproval");
services.AddCaseCardCrudApi<CaseworkerCaseCardModel>("Caseworker");
services.AddCaseCardCrudApi<ComplaintCaseCardModel>("Complaint");
services.AddCaseCardCrudApi<CreditorCaseCardModel>("Creditor");
services.AddCaseCardCrudApi<DamageAssessmentCaseCardModel>("DamageAssessment");
services.AddCaseCardCrudApi<DamageLocationCaseCardModel>("DamageLocation");
services.AddCaseCardCrudApi<DamagedObjectCaseCardModel>("DamagedObject");
services.AddCaseCardCrudApi<DispensationApprovalCaseCardModel>("DispensationApproval");
services.AddCaseCardCrudApi<DispensationRequestCaseCardModel>("DispensationRequest");
services.AddCaseCardCrudApi<DroughtEventReportCaseCardModel>("DroughtEventReport");
services.AddCaseCardCrudApi<ExpenseCaseCardModel>("Expense");
services.AddCaseCardCrudApi<FeeCaseFileApprovalCaseCardModel>("FeeCaseFileApproval");
services.AddCaseCardCrudApi<FeeCaseFileCaseCardModel>("FeeCaseFile");
services.AddCaseCardCrudApi<FeeLocalAssessorApprovalCaseCardModel>("FeeLocalAssessorApproval");
services.AddCaseCardCrudApi<FeeLocalAssessorCaseCardModel>("FeeLocalAssessor");
services.AddCaseCardCrudApi<FeeReviewApprovalCaseCardModel>("FeeReviewApproval");
services.AddCaseCardCrudApi<FeeReviewCaseCardModel>("FeeReview");
services.AddCaseCardCrudApi<FeeSiteSurveyApprovalCaseCardModel>("FeeSiteSurveyApproval");
services.AddCaseCardCrudApi<FeeSiteSurveyCaseCardModel>("FeeSiteSurvey");
services.AddCaseCardCrudApi<FloodEventReportCaseCardModel>("FloodEventReport");
services.AddCaseCardCrudApi<InjuredPartyAssessmentHearingApprovalCaseCardModel>("InjuredPartyAssessmentHearingApproval");
services.AddCaseCardCrudApi<InjuredPartyAssessmentHearingCaseCardModel>("InjuredPartyAssessmentHearing");
services.AddCaseCardCrudApi<InjuredPartyCaseCardModel>("InjuredParty");
services.AddCaseCardCrudApi<InspectionAppointmentCaseCardModel>("InspectionAppointment");
services.AddCaseCardCrudApi<InternalNotesCaseCardModel>("InternalNotes");
services.AddCaseCardCrudApi<LeadInsuranceCaseCardModel>("LeadInsurance");
services.AddCaseCardCrudApi<LocalAssessorCaseCardModel>("LocalAssessor");
services.AddCaseCardCrudApi<LossEventCaseCardModel>("LossEvent");
services.AddCaseCardCrudApi<ReimburseCaseCardModel>("Reimburse");
services.AddCaseCardCrudApi<RepresentativeCaseCardModel>("Representative");
services.AddCaseCardCrudApi<ReviewCaseCardModel>("Review");
services.AddCaseCardCrudApi<SiteSurveyCaseCardModel>("SiteSurvey");
services.AddCaseCardCrudApi<StormSurgeEventReportCaseCardModel>("StormSurgeEventReport");
services.AddCaseCardCrudApi<SupervisoryApprovalCaseCardModel>("SupervisoryApproval");
services.AddCaseCardCrudApi<TerrorEventReportCaseCardModel>("TerrorEventReport");

// The service is resolved from the built host, so this call must come after Build. It must also
// come before RunAsync, which does not return while the app runs.
var host = builder.Build();
host.Services.GetRequiredService<IAuthenticationService>().StartCheckingForTokenCookie();
await host.RunAsync();
