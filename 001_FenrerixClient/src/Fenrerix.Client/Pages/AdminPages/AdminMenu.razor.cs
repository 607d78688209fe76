/*
 * Builds the admin side menu in code from a fixed table. The SideMenu's content is a
 * CascadingValue named CurrentUri that carries the current URL. Inside it, each table row becomes
 * an AuthorizeView wrapping a SideMenuItem, so a row is shown only to users in one of its roles.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Fenrerix.Client.Shared;

namespace Fenrerix.Client.Pages.AdminPages;

/// <summary>
/// Side menu of AdminLayout: one item per admin page, shown to the roles the page authorizes.
/// </summary>
public class AdminMenu : ComponentBase
{
    /// <summary>
    /// Rows appear in menu order. Roles is a comma-separated list handed to AuthorizeView, which
    /// shows the row if the user is in any one of those roles. Only the root row uses
    /// NavLinkMatch.All; its HRef "/admin" is a prefix of every other HRef in the table.
    /// </summary>
    private static readonly (string Title, string HRef, string Icon, string Roles, NavLinkMatch Match)[] Items =
    {
        ("Administration", "/admin", "fa-wrench", "SystemAdministrator,Supervisor,LocalAdministrator", NavLinkMatch.All),
        ("Hændelser", "/admin/haendelser", "fa-cloud-bolt", "SystemAdministrator,Supervisor", NavLinkMatch.Prefix),
        ("Brugere", "/admin/brugere", "fa-users", "SystemAdministrator,LocalAdministrator", NavLinkMatch.Prefix),
        ("Invitationer", "/admin/invitationer", "fa-envelope", "SystemAdministrator,LocalAdministrator", NavLinkMatch.Prefix),
        ("Forsikringsselskaber", "/admin/forsikringsselskaber", "fa-building", "SystemAdministrator", NavLinkMatch.Prefix),
        ("Godtgørelsessatser", "/admin/godtgoerelsessatser", "fa-trophy", "Supervisor", NavLinkMatch.Prefix),
        ("Satser", "/admin/selvrisici", "fa-percent", "SystemAdministrator", NavLinkMatch.Prefix),
        ("Kategorier", "/admin/kategorier", "fa-tags", "SystemAdministrator", NavLinkMatch.Prefix),
        ("Tjeklister", "/admin/tjeklister", "fa-list-check", "SystemAdministrator", NavLinkMatch.Prefix),
        ("Vejledningstekster", "/admin/vejledningstekster", "fa-circle-info", "SystemAdministrator", NavLinkMatch.Prefix),
        ("Overførsler", "/admin/regnskab/overfoersler", "fa-money-bill-transfer", "SystemAdministrator", NavLinkMatch.Prefix),
        ("Driftsmeddelelser", "/admin/driftsmeddelelser", "fa-bullhorn", "SystemAdministrator", NavLinkMatch.Prefix),
    };

    [Inject]
    private NavigationManager NavigationManager { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SideMenu>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(menu =>
        {
            // Evaluated each time SideMenu re-renders on navigation, so the active item follows the URL.
            menu.OpenComponent<CascadingValue<string>>(2);
            menu.AddComponentParameter(3, "Name", "CurrentUri");
            // NavigationManager.Uri is the absolute URI, including scheme and host, not just the
            // path.
            menu.AddComponentParameter(4, "Value", NavigationManager.Uri);
            menu.AddAttribute(5, "ChildContent", (RenderFragment)(items =>
            {
                // The loop reuses sequence numbers 6 to 13 for every row, which Blazor expects
                // because a sequence number marks a source position. With no key set, rows are
                // matched by their order.
                foreach (var item in Items)
                {
                    items.OpenComponent<AuthorizeView>(6);
                    items.AddComponentParameter(7, "Roles", item.Roles);
                    // AuthorizeView's ChildContent is a RenderFragment<AuthenticationState>. The
                    // state argument is unused because visibility is decided by Roles alone.
                    items.AddAttribute(8, "ChildContent", (RenderFragment<AuthenticationState>)(context => link =>
                    {
                        link.OpenComponent<SideMenuItem>(9);
                        link.AddComponentParameter(10, "Title", item.Title);
                        link.AddComponentParameter(11, "HRef", item.HRef);
                        link.AddComponentParameter(12, "Icon", item.Icon);
                        link.AddComponentParameter(13, "Match", item.Match);
                        link.CloseComponent();
                    }));
                    items.CloseComponent();
                }
            }));
            menu.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
