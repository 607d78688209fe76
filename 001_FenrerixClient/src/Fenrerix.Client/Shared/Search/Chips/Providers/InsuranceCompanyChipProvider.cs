/*
 * Turns a "forsikring" query value into a chip named after the insurance company that
 * IInsuranceCompanyService returns for it.
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Services;

namespace Fenrerix.Client.Shared.Search.Chips;

public class InsuranceCompanyChipProvider : ChipProvider
{
    public override bool CanHandleQueryParameter(string queryParam) => queryParam == "forsikring";
    
    public override async Task<Chip> GetChipInfo(string queryValue)
    {
        return new Chip() 
        {
            Prefix = "Forsikringsselskab",
            Text = await GetName(queryValue),
            Value = queryValue,
            IconClass = "fa-light fa-umbrella",
            QueryParameter = "forsikring",
        };
    }
    
    [Inject] 
    private IInsuranceCompanyService InsuranceCompanyService { get; set; } = null!;
    
    /// <summary>
    /// The query value goes to the service unchanged as the CVR string, and the returned company's
    /// Name becomes the chip text.
    /// </summary>
    private async Task<string> GetName(string cvr)
    {
        var insurance = await InsuranceCompanyService.GetInsuranceCompanyInfoByCvr(cvr);
        return insurance.Name;
    }
}
