/*
 * Renders a fixed logged-out notice at the "/loggetud" route, advising the user to clear temporary
 * browser files and close all windows. It has no parameters and holds no state, so every render
 * produces identical markup.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;


namespace Fenrerix.Client.Pages;


[Route("/loggetud")]
public class LoggedOut : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<div class=\"container my-4\"><div class=\"card\"><div class=\"card-body\"><div class=\"d-flex justify-content-between\"><h4 class=\"card-title\">Du er nu logget ud</h4></div>\r\n            <p>\r\n                Hvis andre har adgang til denne computer, anbefaler vi, at du sletter browserens midlertidige filer og derefter lukker browseren.\r\n            </p>\r\n            <p>Vær opmærksom på at lukke alle åbne vinduer.</p></div></div></div>");
    }
}
