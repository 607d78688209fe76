/*
 * Not-found page. It renders one fixed markup block: a warning-styled card header and a short
 * explanatory message, with no parameters, state or logic.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Fenrerix.Client.Shared
{
    public class NotFound : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<div class=\"container my-4\"><div class=\"card mb-3\"><h4 class=\"card-header bg-warning\">Siden er ikke fundet</h4>\r\n        <div class=\"card-body\"><p class=\"card-text\">Du har angivet en forkert adresse, eller siden du efterspørger mangler.</p></div></div></div>");
        }
    }
}
