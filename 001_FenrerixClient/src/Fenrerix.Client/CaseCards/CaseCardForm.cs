/*
 * Abstract base for case-card form components, giving each the card model, a FormMode and the
 * owning case file as parameters.
 */
using Fenrerix.Client.Shared;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Microsoft.AspNetCore.Components;

namespace Fenrerix.Client.CaseCards;

public abstract class CaseCardForm<TModel> : ComponentBase
    where TModel : CaseCardModel
{
    [Parameter]
    public TModel? Model { get; set; }

    [Parameter]
    public FormMode EditMode { get; set; }

    [Parameter]
    public CaseFileModel? CaseFile { get; set; }
}
