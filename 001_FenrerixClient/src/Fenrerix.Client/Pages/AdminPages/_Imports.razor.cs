/*
 * Empty component that only marks itself with AdminLayout and renders nothing.
 */
using Microsoft.AspNetCore.Components;

namespace Fenrerix.Client.Pages.AdminPages;
[Layout(typeof(AdminLayout))]
public class _Imports: ComponentBase
{
}
