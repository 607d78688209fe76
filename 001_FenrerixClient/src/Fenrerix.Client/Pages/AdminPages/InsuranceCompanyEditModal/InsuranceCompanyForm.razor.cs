/*
 * Reads the company from the cascading edit modal once, at initialization, into the field the form
 * uses.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Fenrerix.Client.Shared;
using Fenrerix.Models;

namespace Fenrerix.Client.Pages.AdminPages;

[Layout(typeof(AdminLayout))]
public partial class InsuranceCompanyForm : ComponentBase
{
    [CascadingParameter] public InsuranceCompanyEditModal EditModal { get; set; }
    
    private InsuranceCompanyModel Company;
    
    protected override Task OnInitializedAsync()
    {
        // EditModal must be cascaded before initialization, or this line throws.
        Company = EditModal.Company;
        return base.OnInitializedAsync();
    }
}
