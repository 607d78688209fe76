/*
 * On initialization, looks up the insurance company's name when an id is given and builds a link
 * to the case under the app's base URI and the 'sager/' path.
 */
using Fenrerix.Shared;
namespace Fenrerix.Client.Shared.Wizard;

public partial class SytenexWizardReceipt
{
    [Parameter]
    public string? CaseFileNumber { get; set; }

    [Parameter]
    public Guid? InsuranceCompanyId { get; set; }

    string? CaseUrl { get; set; }

    string? InsuranceCompanyName { get; set; }

    [Inject]
    IInsuranceCompanyService InsuranceCompanyService { get; set; } = null!;

    [Inject]
    NavigationManager NavigationManager { get; set; } = null!;

    protected override async Task OnInitializedAsync()
    {
        if (InsuranceCompanyId.HasValue)
        {
            InsuranceCompanyInfo info = await InsuranceCompanyService.GetInsuranceCompanyInfo(InsuranceCompanyId.Value);

            InsuranceCompanyName = info.Name;
        }

        // With a null CaseFileNumber, the URL ends in 'sager/'.
        CaseUrl = NavigationManager.BaseUri + "sager/" + CaseFileNumber;

        await base.OnInitializedAsync();
    }
}
