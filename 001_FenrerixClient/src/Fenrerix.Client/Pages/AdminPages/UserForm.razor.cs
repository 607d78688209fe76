/*
 * Empty component whose only effect is placing itself under AdminLayout.
 */
using Microsoft.AspNetCore.Components;

namespace Fenrerix.Client.Pages.AdminPages;

[Layout(typeof(AdminLayout))]
public class UserForm : ComponentBase
{
}
