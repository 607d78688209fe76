/*
 * Blazor modal form for choosing the participant roles of a new conversation and creating it
 * through the conversation service. On init it wraps the model in an EditContext and offers the
 * injured party, caseworker and local assessor roles minus the user's own role. Picking a role ORs
 * it into the model's flag field; removing one clears that bit. A JS module imported after the
 * first render resets the selector; a valid submit creates the conversation and closes with its
 * id.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.Badges;
using Fenrerix.Domain.Core;
using Fenrerix.Shared;
using System.Collections.Generic;

namespace Fenrerix.Client.Pages.CaseFilePages.Conversation;

[Layout(typeof(CaseFileLayout))]
public partial class ConversationModal : ComponentBase
{
    [Parameter]
    public CreateConversationModel? Conversation { get; set; }
    [Parameter] 
    public CaseFileRole UserRole { get; set; }
    [CascadingParameter] 
    public BlazoredModalInstance ModalInstance { get; set; } = default!;

    /// <summary>
    /// Disabled once every offered role is already selected (e.g. options Caseworker and
    /// LocalAssessor with flags Caseworker|LocalAssessor gives true), or when nothing is selected
    /// and no roles are offered.
    /// </summary>
    public bool _disableSelector
    {
        get
        {
            if (Conversation.ParticipantCaseFileRoles.HasValue)
            {
                return _participantOptions.All(x => Conversation.ParticipantCaseFileRoles.Value.HasFlag(x));
            }
            else
            {
                return !_participantOptions.Any();
            }
        }
    }

    IJSObjectReference Module = default!;

    protected override async Task OnInitializedAsync()
    { 
        await base.OnInitializedAsync();

        if (Conversation != null)
            Context = new EditContext(Conversation);

        // Masking out the user's own bits means a Caseworker user is offered only InjuredParty and
        // LocalAssessor; None is filtered because HasFlag(None) is always true.
        var conversationRoles = (CaseFileRole.InjuredParty | CaseFileRole.Caseworker | CaseFileRole.LocalAssessor) & ~UserRole;
        foreach (var role in Enum.GetValues<CaseFileRole>().Where(x => conversationRoles.HasFlag(x) && x != CaseFileRole.None))
        {
            _participantOptions.Add(role);
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();
    }

    public IList<CaseFileRole> _participantOptions = new List<CaseFileRole>();

    private async Task AddRole(ChangeEventArgs obj)
    {
        var val = obj.Value.ToString()!;
        // The select's value string is parsed as a role name or number; an unknown name throws.
        var role = (CaseFileRole)Enum.Parse(typeof(CaseFileRole), val);
        if (Conversation != null)
        {
            if(Conversation.ParticipantCaseFileRoles.HasValue)
                Conversation.ParticipantCaseFileRoles |= role;
            else
                Conversation.ParticipantCaseFileRoles = role;

            // Tells the EditContext the field changed so its validation re-runs for the new
            // selection.
            Context.NotifyFieldChanged(Context.Field(nameof(Conversation.ParticipantCaseFileRoles)));

            // Calls the module loaded in OnAfterRenderAsync, so this relies on that import having
            // finished.
            await Module.InvokeVoidAsync("setDefaultValue");
        }
    }

    private void RemoveRole(CaseFileRole role)
    {
        if (Conversation != null)
        {
            Conversation.ParticipantCaseFileRoles &= ~role;
            // An empty selection is stored as null rather than None, so HasValue keeps meaning at
            // least one role is chosen.
            if (Conversation.ParticipantCaseFileRoles == CaseFileRole.None)
                Conversation.ParticipantCaseFileRoles = null;
        }
    }
        

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // JS interop is only used after rendering, so the module is imported once on the first
            // render.
            Module = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "./Pages/CaseFilePages/Conversation/ConversationModal.razor.js");
        }
    }
    private void Close()
    {
        ModalInstance.CloseAsync(ModalResult.Cancel());
    }

    Guid? _newConversationId;
    private async Task HandleValidSubmit()
    {
        // Only reached for a valid submit of the form bound to Conversation, hence the
        // null-forgiving operator.
        var conversationId = await ConversationService.CreateConversation(Conversation!);
        _newConversationId = conversationId;
        await ModalInstance.CloseAsync(ModalResult.Ok(_newConversationId));
    }

    [Inject]
    IJSRuntime JSRuntime { get; set; } = default!;

    [Inject]
    IConversationService ConversationService { get; set; } = default!;

    private EditContext Context { get; set; } = default!;

    /// <summary>
    /// Splits a combined value into its single non-None flags, e.g. InjuredParty|Caseworker yields
    /// both, in enum declaration order.
    /// </summary>
    static IEnumerable<CaseFileRole> GetFlags(CaseFileRole input)
    {
        foreach (CaseFileRole value in Enum.GetValues(input.GetType()))
        {
            if (input.HasFlag(value) && value != CaseFileRole.None)
                yield return value;
        }
    }
}
