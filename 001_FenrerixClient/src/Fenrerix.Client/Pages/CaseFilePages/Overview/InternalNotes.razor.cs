/*
 * Renders InternalNotesDisplayCard for the case file the parent passes in.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.CaseCards;
using Fenrerix.Models;

namespace Fenrerix.Client.Pages.CaseFilePages.Overview;

/// <summary>
/// The caseworkers' internal notes on the overview page.
/// </summary>
public class InternalNotes : ComponentBase
{
    [Parameter]
    public CaseFileModel? CaseFile { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing renders until the parent supplies a case file, so the card never receives null.
        if (CaseFile == null)
        {
            return;
        }

        builder.OpenComponent<InternalNotesDisplayCard>(0);
        builder.AddComponentParameter(1, "CaseFile", CaseFile);
        builder.CloseComponent();
    }
}
