/*
 * Renders instruction text inside a collapsible region whose visibility follows the Show
 * parameter; nothing at all is rendered while Text is null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Fenrerix.Client.Shared.Instructions;

public class WizardInstructionArea : ComponentBase
{
    [Parameter]
    public string Id { get; set; }

    [Parameter]
    public bool Show { get; set; }

    [Parameter]
    public string Text { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (Text != null) {
            __builder.OpenElement(0, "div");
            // When shown, the outer div is d-flex and the inner collapse div gains "show d-flex".
            // When hidden, the outer div is d-none and the inner one keeps only "collapse".
            __builder.AddAttribute(1, "class", (Show ? "d-flex" : "d-none") + " justify-content-between instruction-area h-100");
            __builder.AddAttribute(2, "b-sy7y1k235y");
            __builder.OpenElement(3, "div");
            // An InstructionButton given the same Id names this element in its aria-controls.
            __builder.AddAttribute(4, "id", Id);
            __builder.AddAttribute(5, "class", "collapse " + _className + "  p-3 justify-content-start");
            __builder.AddAttribute(6, "b-sy7y1k235y");
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "flex-grow-1");
            __builder.AddAttribute(9, "b-sy7y1k235y");
            // Text is cast to MarkupString, so it is inserted as raw HTML without encoding.
            __builder.AddContent(10, (MarkupString)Text);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
    private string _className {
        get {
            if (!Show)
                return "";
            return "show d-flex";
        }
    }
}
