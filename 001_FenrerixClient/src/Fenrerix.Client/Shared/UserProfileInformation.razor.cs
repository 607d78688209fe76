/*
 * Shows the profile of the user tied to a case file. The profile is looked up by UserId or by Cpr
 * through IUserService, together with the cascaded CaseFile's CaseFileId. GetOrUpdateUser runs on
 * initialization and on every parameter set. It remembers the last UserId and Cpr it fetched for,
 * so unchanged parameters cause no new request, and it sets AttemptMade when it finishes. Once a
 * user is loaded and an attempt has finished, the render tree shows the profile fields; otherwise
 * it shows a span with the current error message.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Services;
using Fenrerix.Models;
using Fenrerix.Shared;

namespace Fenrerix.Client.Shared;

public class UserProfileInformation : ComponentBase
{
    [Parameter]
    public string Cpr { get; set; }

    [Parameter]
    public string Cvr { get; set; }

    [Parameter]
    public Guid? UserId { get; set; }

    [CascadingParameter]
    public CaseFileModel CaseFile { get; set; } = new CaseFileModel();
    [Inject]
    private IUserService UserService { get; set; } = default!;

    private UserProfileInfo? User { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object> InputAttributes { get; set; } = default!;

    /// <summary>
    /// These fields hold the values last fetched for. GetOrUpdateUser compares against them to skip
    /// repeated lookups.
    /// </summary>
    private Guid? _previousUserId;
    private string? _previousCpr;
    private string? _errorMessage;

    /// <summary>
    /// True only for a loaded user whose Email is null; it switches the e-mail field to a warning
    /// text.
    /// </summary>
    private bool EmailMissing => User != null && User.Email == null;

    private bool AttemptMade { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "gray-band p-4 py-3");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "d-flex flex-column gap-2");
        builder.AddMarkupContent(4, "<label>PROFILOPLYSNINGER</label>");
        // Blazor renders while OnInitializedAsync is still awaiting the first lookup. AttemptMade
        // is false at that point and _errorMessage is null, so the else branch shows an empty span
        // until the lookup returns.
        if (User != null && AttemptMade)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "d-flex flex-column gap-2");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "row");
            builder.OpenComponent<SytenexDisplayField>(9);
            builder.AddComponentParameter(10, "Label", "Navn");
            builder.AddComponentParameter(11, "class", "col-4");
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(content => content.AddContent(13, User.Name)));
            builder.CloseComponent();
            builder.OpenComponent<SytenexDisplayField>(14);
            builder.AddComponentParameter(15, "Label", "Telefonnummer");
            builder.AddComponentParameter(16, "class", "col-4");
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(content => content.AddContent(18, User.PhoneNumber)));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "row");
            builder.OpenComponent<SytenexDisplayField>(21);
            builder.AddComponentParameter(22, "Label", "Adresse");
            builder.AddComponentParameter(23, "class", "col-4");
            builder.AddAttribute(24, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(25, "span");
                // The address is formatted as "Address, PostalCode City", and a user without a
                // postal address gets an empty string.
                content.AddContent(26, User.PostalAddress != null
                    ? $"{User.PostalAddress.Address}, {User.PostalAddress.PostalCode} {User.PostalAddress.City}"
                    : "");
                content.CloseElement();
            }));
            builder.CloseComponent();
            builder.OpenComponent<SytenexDisplayField>(27);
            builder.AddComponentParameter(28, "Label", "E-mail");
            builder.AddComponentParameter(29, "class", "col-4");
            builder.AddAttribute(30, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(31, "span");
                content.AddAttribute(32, "class", EmailMissing ? "text-warning" : "");
                content.AddContent(33, EmailMissing ? "Ikke udfyldt - notifikationer sendes ikke" : User.Email);
                content.CloseElement();
            }));
            builder.CloseComponent();
            builder.OpenComponent<SytenexDisplayField>(34);
            builder.AddComponentParameter(35, "Label", "E-mailnotifikationer deaktiveret?");
            builder.AddComponentParameter(36, "class", "col-4");
            builder.AddAttribute(37, "ChildContent", (RenderFragment)(content => content.AddContent(38, User.DisableEmailNotifications ? "Ja" : "Nej")));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(39, "span");
            builder.AddContent(40, _errorMessage);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        await GetOrUpdateUser();
        await base.OnInitializedAsync();
    }

    protected override async Task OnParametersSetAsync()
    {
        await GetOrUpdateUser();
        await base.OnParametersSetAsync();
    }

    private async Task GetOrUpdateUser()
    {
        // UserId takes precedence over Cpr. Example: if both are set on first load, initialization
        // fetches by id. The following OnParametersSetAsync finds UserId unchanged, but
        // _previousCpr is still null, so the Cpr branch runs and User is replaced by the Cpr
        // lookup.
        if (UserId != null && UserId != _previousUserId)
        {
            // A null result here sets no error message, so the render shows whatever _errorMessage
            // already holds, which starts empty.
            User = await UserService.GetUserProfileInfoFromIdAsync(CaseFile.CaseFileId, UserId.Value);
            _previousUserId = UserId;
        }
        else if (Cpr != null && Cpr != _previousCpr)
        {
            User = await UserService.GetUserProfileInfoFromCprAsync(CaseFile.CaseFileId, Cpr);
            if (User == null)
            {
                // An error set here is not cleared by later successful lookups, but it is only
                // shown while User is null or before an attempt has finished.
                _errorMessage = "Brugeren har endnu ikke været logget ind i Fenrerix, og der findes derfor ikke en brugerprofil";
            }

            _previousCpr = Cpr;
        }
        else if (UserId == null && Cpr == null)
        {
            // This branch is reached only when neither identifier is given, and User keeps
            // whatever an earlier lookup returned.
            _errorMessage = "Sagen har ikke nogen bruger tilknyttet, og der findes derfor ikke en brugerprofil";
        }

        // AttemptMade is set after every call, including calls where no lookup ran.
        AttemptMade = true;
    }
}
