/*
 * Renders a plain Administration heading at /admin for system administrators, supervisors and
 * local administrators whose profile is complete.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Shared;

namespace Fenrerix.Client.Pages.AdminPages
{
    [Authorize(Roles = "SystemAdministrator,Supervisor,LocalAdministrator", Policy = "ProfileComplete")]
    [Layout(typeof(AdminLayout))]
    [Route("/admin")]
    public class Index : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h4>Administration</h4>");
        }
    }
}
