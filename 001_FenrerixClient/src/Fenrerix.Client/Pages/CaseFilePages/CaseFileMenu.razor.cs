/*
 * Renders the side menu for one case file, and renders nothing until a CaseFileModel has been
 * cascaded in. When one is present, it opens a single SideMenu whose child content is a fixed
 * sequence of SideMenuItem entries, each linking to a path under /sager/{case file number}. Each
 * entry also receives the notification list stored under its own key in CaseFileNotifications.
 * Four entries (Tilsyn, Godtgørelser, Dispensation and Historik) are wrapped in
 * CaseFileAuthorizeView with a combined role value, so whether they appear is decided by that
 * component.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Shared;

namespace Fenrerix.Client.Pages.CaseFilePages;

/// <summary>
/// Declares CaseFileLayout as the layout for this component, so the menu is placed inside that
/// layout's frame.
/// </summary>
[Layout(typeof(CaseFileLayout))]
public class CaseFileMenu : ComponentBase
{
    /// <summary>
    /// Filled from an ancestor's cascading value of type CaseFileModel. It stays null when no
    /// ancestor supplies one, and the render method then emits nothing at all.
    /// </summary>
    [CascadingParameter]
    public CaseFileModel? CaseFile { get; set; }

    /// <summary>
    /// Maps a per-page key to that page's notifications. Apart from "overblik", each key equals the
    /// last path segment of its menu link, for example "breve" for /sager/{number}/breve.
    /// </summary>
    [Parameter]
    public IDictionary<string, IList<NotificationInfo>>? CaseFileNotifications { get; set; }
    
    /// <summary>
    /// Builds the whole menu by hand on the render tree. The integer passed to every Open, Add and
    /// Close call is a sequence number that the renderer uses to match frames between renders.
    /// These numbers must stay unique and ascending in source order, so a new entry needs its own
    /// fresh numbers rather than reused ones.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // This guard gates the whole menu. With no case file there is no number to build links
        // from, so SideMenu is not opened and the output stays empty.
        if (CaseFile is not null)
        {
            __builder.OpenComponent<Shared.SideMenu>(0);
            // SideMenu's content is passed as a RenderFragment lambda. The lambda reads CaseFile
            // and CaseFileNotifications when SideMenu invokes it, not when it is created here.
            __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
            {
                // Every entry follows the same Open, five parameters, Close pattern. An Open
                // without its matching Close would leave the frames unbalanced and break the rest
                // of the tree.
                __builder2.OpenComponent<Shared.SideMenuItem>(2);
                __builder2.AddComponentParameter(3, "Title", "Overblik");
                // Each link is built from the case file number. With CaseFileNumber 123, this
                // yields "/sager/123" here and "/sager/123/beskeder" for the next entry.
                __builder2.AddComponentParameter(4, "HRef", $"/sager/{CaseFile?.CaseFileNumber}");
                __builder2.AddComponentParameter(5, "Icon", "fa-bars-progress");
                // The overview link uses NavLinkMatch.All, so it is marked active only on exactly
                // /sager/123. With Prefix it would also match /sager/123/breve and every other
                // sub-page, because they all start with its href.
                __builder2.AddComponentParameter(6, "Match", NavLinkMatch.All);
                // The null-conditional only covers a null dictionary, in which case every entry
                // gets null. When a dictionary is supplied, it must hold this key and every other
                // key looked up below, since the indexer is read for each entry on every render.
                __builder2.AddComponentParameter(7, "PageNotifications", CaseFileNotifications?["overblik"]);
                __builder2.CloseComponent();
                // Inserts the whitespace text that separates the entries in the output, matching
                // the spacing between the items' markup.
                __builder2.AddMarkupContent(8, "\r\n        ");
                __builder2.OpenComponent<Shared.SideMenuItem>(9);
                __builder2.AddComponentParameter(10, "Title", "Beskeder");
                __builder2.AddComponentParameter(11, "HRef", $"/sager/{CaseFile?.CaseFileNumber}/beskeder");
                __builder2.AddComponentParameter(12, "Icon", "fa-messages");
                // Sub-pages use Prefix matching, so the entry stays active on deeper paths such as
                // /sager/123/beskeder/5.
                __builder2.AddComponentParameter(13, "Match", NavLinkMatch.Prefix);
                __builder2.AddComponentParameter(14, "PageNotifications", CaseFileNotifications?["beskeder"]);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(15, "\r\n        ");
                __builder2.OpenComponent<Shared.SideMenuItem>(16);
                __builder2.AddComponentParameter(17, "Title", "Breve");
                __builder2.AddComponentParameter(18, "HRef", $"/sager/{CaseFile?.CaseFileNumber}/breve");
                __builder2.AddComponentParameter(19, "Icon", "fa-mailbox-flag-up");
                __builder2.AddComponentParameter(20, "Match", NavLinkMatch.Prefix);
                __builder2.AddComponentParameter(21, "PageNotifications", CaseFileNotifications?["breve"]);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(22, "\r\n        ");
                __builder2.OpenComponent<Shared.SideMenuItem>(23);
                __builder2.AddComponentParameter(24, "Title", "Anmeldelse");
                __builder2.AddComponentParameter(25, "HRef", $"/sager/{CaseFile?.CaseFileNumber}/anmeldelse");
                __builder2.AddComponentParameter(26, "Icon", "fa-inbox-in");
                __builder2.AddComponentParameter(27, "Match", NavLinkMatch.Prefix);
                __builder2.AddComponentParameter(28, "PageNotifications", CaseFileNotifications?["anmeldelse"]);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(29, "\r\n        ");
                __builder2.OpenComponent<Shared.SideMenuItem>(30);
                __builder2.AddComponentParameter(31, "Title", "Parter");
                __builder2.AddComponentParameter(32, "HRef", $"/sager/{CaseFile?.CaseFileNumber}/parter");
                __builder2.AddComponentParameter(33, "Icon", "fa-folder-user");
                __builder2.AddComponentParameter(34, "Match", NavLinkMatch.Prefix);
                __builder2.AddComponentParameter(35, "PageNotifications", CaseFileNotifications?["parter"]);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(36, "\r\n        ");
                __builder2.OpenComponent<Shared.SideMenuItem>(37);
                __builder2.AddComponentParameter(38, "Title", "Taksation");
                __builder2.AddComponentParameter(39, "HRef", $"/sager/{CaseFile?.CaseFileNumber}/taksation");
                __builder2.AddComponentParameter(40, "Icon", "fa-magnifying-glass-dollar");
                __builder2.AddComponentParameter(41, "Match", NavLinkMatch.Prefix);
                __builder2.AddComponentParameter(42, "PageNotifications", CaseFileNotifications?["taksation"]);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(43, "\r\n        ");
                __builder2.OpenComponent<Shared.SideMenuItem>(44);
                __builder2.AddComponentParameter(45, "Title", "Partshøring");
                __builder2.AddComponentParameter(46, "HRef", $"/sager/{CaseFile?.CaseFileNumber}/partshoering");
                __builder2.AddComponentParameter(47, "Icon", "fa-user-check");
                __builder2.AddComponentParameter(48, "Match", NavLinkMatch.Prefix);
                __builder2.AddComponentParameter(49, "PageNotifications", CaseFileNotifications?["partshoering"]);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(50, "\r\n        ");
                __builder2.OpenComponent<Shared.SideMenuItem>(51);
                __builder2.AddComponentParameter(52, "Title", "Afgørelser");
                __builder2.AddComponentParameter(53, "HRef", $"/sager/{CaseFile?.CaseFileNumber}/afgoerelser");
                __builder2.AddComponentParameter(54, "Icon", "fa-gavel");
                __builder2.AddComponentParameter(55, "Match", NavLinkMatch.Prefix);
                __builder2.AddComponentParameter(56, "PageNotifications", CaseFileNotifications?["afgoerelser"]);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(57, "\r\n        ");
                __builder2.OpenComponent<Shared.SideMenuItem>(58);
                __builder2.AddComponentParameter(59, "Title", "Omkostninger");
                __builder2.AddComponentParameter(60, "HRef", $"/sager/{CaseFile?.CaseFileNumber}/omkostninger");
                __builder2.AddComponentParameter(61, "Icon", "fa-receipt");
                __builder2.AddComponentParameter(62, "Match", NavLinkMatch.Prefix);
                __builder2.AddComponentParameter(63, "PageNotifications", CaseFileNotifications?["omkostninger"]);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(64, "\r\n        ");
                __builder2.OpenComponent<Shared.SideMenuItem>(65);
                __builder2.AddComponentParameter(66, "Title", "Udbetalinger");
                __builder2.AddComponentParameter(67, "HRef", $"/sager/{CaseFile?.CaseFileNumber}/udbetalinger");
                __builder2.AddComponentParameter(68, "Icon", "fa-hand-holding-dollar");
                __builder2.AddComponentParameter(69, "Match", NavLinkMatch.Prefix);
                __builder2.AddComponentParameter(70, "PageNotifications", CaseFileNotifications?["udbetalinger"]);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(71, "\r\n        ");
                // Wraps a single entry in CaseFileAuthorizeView. This component receives the role
                // value below and its own child content, and whether the Tilsyn entry is shown
                // depends on how it handles that value.
                __builder2.OpenComponent<Shared.CaseFile.CaseFileAuthorizeView>(72);
                // The three roles are combined with bitwise OR into one value. The same
                // combination is used for all four wrapped entries below, so changing who may see
                // one of them means editing each wrapper separately.
                __builder2.AddComponentParameter(73, "CaseFileRoles", CaseFileRole.Administrator | CaseFileRole.Caseworker | CaseFileRole.SuperVisor);
                // The nested fragment uses its own builder parameter. Its sequence numbers
                // continue the outer count (75 onward), which keeps them unique across the whole
                // method.
                __builder2.AddAttribute(74, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<Shared.SideMenuItem>(75);
                    __builder3.AddComponentParameter(76, "Title", "Tilsyn");
                    __builder3.AddComponentParameter(77, "HRef", $"/sager/{CaseFile?.CaseFileNumber}/tilsyn");
                    __builder3.AddComponentParameter(78, "Icon", "fa-clipboard-list-check");
                    __builder3.AddComponentParameter(79, "Match", NavLinkMatch.Prefix);
                    __builder3.AddComponentParameter(80, "PageNotifications", CaseFileNotifications?["tilsyn"]);
                    __builder3.CloseComponent();
                }
                ));
                // Closes the CaseFileAuthorizeView. It must come after the attribute lambda has
                // been added, because attributes can only be attached to a component that is still
                // open.
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(81, "\r\n        ");
                __builder2.OpenComponent<Shared.CaseFile.CaseFileAuthorizeView>(82);
                __builder2.AddComponentParameter(83, "CaseFileRoles", CaseFileRole.Administrator | CaseFileRole.Caseworker | CaseFileRole.SuperVisor);
                __builder2.AddAttribute(84, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<Shared.SideMenuItem>(85);
                    __builder3.AddComponentParameter(86, "Title", "Godtgørelser");
                    __builder3.AddComponentParameter(87, "HRef", $"/sager/{CaseFile?.CaseFileNumber}/godtgoerelser");
                    __builder3.AddComponentParameter(88, "Icon", "fa-trophy");
                    __builder3.AddComponentParameter(89, "Match", NavLinkMatch.Prefix);
                    __builder3.AddComponentParameter(90, "PageNotifications", CaseFileNotifications?["godtgoerelser"]);
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(91, "\r\n        ");
                __builder2.OpenComponent<Shared.CaseFile.CaseFileAuthorizeView>(92);
                __builder2.AddComponentParameter(93, "CaseFileRoles", CaseFileRole.Administrator | CaseFileRole.Caseworker | CaseFileRole.SuperVisor);
                __builder2.AddAttribute(94, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<Shared.SideMenuItem>(95);
                    __builder3.AddComponentParameter(96, "Title", "Dispensation");
                    __builder3.AddComponentParameter(97, "HRef", $"/sager/{CaseFile?.CaseFileNumber}/dispensation");
                    __builder3.AddComponentParameter(98, "Icon", "fa-hands-praying");
                    __builder3.AddComponentParameter(99, "Match", NavLinkMatch.Prefix);
                    __builder3.AddComponentParameter(100, "PageNotifications", CaseFileNotifications?["dispensation"]);
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(101, "\r\n        ");
                // Klager is not wrapped in an authorize view, so it renders for any user whenever
                // a case file is present. This is unlike its neighbours Dispensation and Historik.
                __builder2.OpenComponent<Shared.SideMenuItem>(102);
                __builder2.AddComponentParameter(103, "Title", "Klager");
                __builder2.AddComponentParameter(104, "HRef", $"/sager/{CaseFile?.CaseFileNumber}/klager");
                __builder2.AddComponentParameter(105, "Icon", "fa-message-exclamation");
                __builder2.AddComponentParameter(106, "Match", NavLinkMatch.Prefix);
                __builder2.AddComponentParameter(107, "PageNotifications", CaseFileNotifications?["klager"]);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(108, "\r\n        ");
                // Historik is the last wrapped entry. Its link and notification key "historik"
                // follow the same segment-equals-key rule as the others.
                __builder2.OpenComponent<Shared.CaseFile.CaseFileAuthorizeView>(109);
                __builder2.AddComponentParameter(110, "CaseFileRoles", CaseFileRole.Administrator | CaseFileRole.Caseworker | CaseFileRole.SuperVisor);
                __builder2.AddAttribute(111, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<Shared.SideMenuItem>(112);
                    __builder3.AddComponentParameter(113, "Title", "Historik");
                    __builder3.AddComponentParameter(114, "HRef", $"/sager/{CaseFile?.CaseFileNumber}/historik");
                    __builder3.AddComponentParameter(115, "Icon", "fa-clock-rotate-left");
                    __builder3.AddComponentParameter(116, "Match", NavLinkMatch.Prefix);
                    __builder3.AddComponentParameter(117, "PageNotifications", CaseFileNotifications?["historik"]);
                    __builder3.CloseComponent();
                }
                ));
                // Closes the last wrapper inside SideMenu's content. After this, the child
                // fragment ends, and the outer builder closes SideMenu itself.
                __builder2.CloseComponent();
            }
            ));
            // Closes the SideMenu opened under the case file check. This balances the single outer
            // Open, so the tree is complete whether or not any wrapped entries end up visible.
            __builder.CloseComponent();
        }
    }
}
