/*
 * Displays an attachments case card, with a CRUD API and a case file service injected. Its
 * parameter handling passes straight through to the base component.
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Services;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.CaseCards;

public partial class AttachmentsDisplayCard : CaseCardComponent<AttachmentsCaseCardModel>
{
    [Inject]
    private ICaseCardCrudApi<AttachmentsCaseCardModel> CaseCardCrudApi { get; set; }
        
    [Inject]
    private ICaseFileService CaseFileService { get; set; }
        
    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();
    }
}
