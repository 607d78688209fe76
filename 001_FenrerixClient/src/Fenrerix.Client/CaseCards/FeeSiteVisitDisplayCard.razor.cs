/*
 * Renders a read-only fee card inside a DisplayCard, showing its amount and comment. It adds edit
 * and delete commands only when the card is current and no approved fee approval exists.
 * OnInitializedAsync reads the case file's approval card once and sets three fields: the approved
 * flag, the exists flag and the delete warning text. BuildRenderTree then uses these fields to
 * lock attachments, hide the commands and disable deletion. Delete is handed to the delete command
 * as a callback and removes the card through the injected CRUD API.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.CaseFile;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.CaseCards;

public class FeeSiteSurveyDisplayCard : CaseCardComponent<FeeSiteSurveyCaseCardModel>
{
    /// <summary>
    /// True if an approval exists and has been approved
    /// </summary>
    bool _feeApprovalExistsAndIsApproved;
    /// <summary>
    /// True if an approval exists
    /// </summary>
    bool _feeApprovalExists;
    string? _deleteText;

    /// <summary>
    /// NotNull tells the compiler the injected property is set before use, so Delete dereferences
    /// it without a null check.
    /// </summary>
    [Inject, NotNull]
    ICaseCardCrudApi<FeeSiteSurveyCaseCardModel>? CaseCardCrudApi { get; set; }
    /// <summary>
    /// The same command instance is passed both to the delete-command component and to the edit
    /// button, so the two share its state.
    /// </summary>
    public DelegateCommand EditCommand { get; } = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The integer arguments are Blazor sequence numbers, used to diff renders. Nested
        // fragments continue the numbering, so each number stays unique within its own builder and
        // fixed for its position in the code.
        builder.OpenComponent<DisplayCard>(0);
        builder.AddComponentParameter(1, "CaseCard", CaseCard);
        // Attachments are locked once an approval exists and is approved, but adding them stays
        // allowed after the case is closed.
        builder.AddComponentParameter(2, "DisableAttachmentModification", _feeApprovalExistsAndIsApproved);
        builder.AddComponentParameter(3, "EnableAttachmentModificationAfterCaseClosed", true);
        RenderFragment cardContent = content =>
        {
            content.OpenElement(5, "div");
            content.AddAttribute(6, "class", "d-flex flex-column gap-2");

            content.OpenComponent<SytenexDisplayField>(7);
            content.AddComponentParameter(8, "Label", "Beløb");
            content.AddComponentParameter(9, "class", "col-6");
            RenderFragment amountContent = amount =>
            {
                amount.OpenComponent<SytenexDecimal>(11);
                // A missing amount is shown as 0 rather than left blank.
                amount.AddComponentParameter(12, "Decimal", CaseCard.Amount.GetValueOrDefault());
                amount.CloseComponent();
                amount.AddContent(13, " kr.");
            };
            content.AddAttribute(10, "ChildContent", amountContent);
            content.CloseComponent();
            content.AddMarkupContent(14, "\r\n        ");

            content.OpenComponent<SytenexDisplayField>(15);
            content.AddComponentParameter(16, "Label", "Kommentar");
            content.AddComponentParameter(17, "class", "col-6");
            RenderFragment commentContent = comment =>
            {
                comment.OpenComponent<SytenexLineDelimitedText>(19);
                comment.AddComponentParameter(20, "Value", CaseCard.Comment);
                comment.CloseComponent();
            };
            content.AddAttribute(18, "ChildContent", commentContent);
            content.CloseComponent();

            // Commands are hidden on historic cards and once the approval is approved. An approval
            // that exists but is not yet approved still shows them, with only deletion disabled.
            if (!IsHistoricCard && !_feeApprovalExistsAndIsApproved)
            {
                content.OpenComponent<CaseFileAuthorizeView>(21);
                // These casts to nullable types, like the Guid? and ICommand casts below, give
                // each value the declared type of its component parameter.
                content.AddComponentParameter(22, "CaseFileRoles", (CaseFileRole?)CaseFileRole.Caseworker);
                RenderFragment commandsContent = commands =>
                {
                    commands.OpenElement(24, "div");
                    commands.AddAttribute(25, "class", "d-flex justify-content-end");

                    commands.OpenComponent<SytenexDeleteCaseCardCommand<FeeSiteSurveyCaseCardModel, FeeSiteSurveyCaseCardForm>>(26);
                    commands.AddComponentParameter(27, "Command", EditCommand);
                    commands.AddComponentParameter(28, "CaseCardId", (Guid?)CaseCard.CaseCardId);
                    commands.AddComponentParameter(29, "DialogTitle", "Redigér godtgørelsesanmodning");
                    commands.AddComponentParameter(30, "Delete", EventCallback.Factory.Create<FeeSiteSurveyCaseCardModel>(this, Delete));
                    commands.AddComponentParameter(31, "DeleteButtonText", "Slet godtgørelsesanmodning");
                    commands.AddComponentParameter(32, "DeleteWarningText", _deleteText);
                    // Deletion is blocked whenever any approval exists, whether or not it is
                    // approved.
                    commands.AddComponentParameter(33, "DisableDelete", _feeApprovalExists);
                    commands.CloseComponent();
                    commands.AddMarkupContent(34, "\r\n                    ");

                    commands.OpenComponent<SytenexCommandButton>(35);
                    commands.AddComponentParameter(36, "class", "btn btn-primary");
                    commands.AddComponentParameter(37, "Command", (ICommand)EditCommand);
                    RenderFragment buttonContent = button =>
                    {
                        button.AddMarkupContent(39, "<i class=\"fa-duotone fa-pencil\"></i>\r\n                        ");
                        button.AddMarkupContent(40, "<span>Redigér</span>");
                    };
                    commands.AddAttribute(38, "ChildContent", buttonContent);
                    commands.CloseComponent();

                    commands.CloseElement();
                };
                content.AddAttribute(23, "ChildContent", commandsContent);
                content.CloseComponent();
            }

            content.CloseElement();
        };
        builder.AddAttribute(4, "ChildContent", cardContent);
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {             
        // Disable delete button if an Approval Case Card exists for this case
        await base.OnInitializedAsync();
        // CaseFile is read only after the base initialization completes.
        var approvalCaseCard = CaseFile.FeeSiteSurveyApprovalCaseCard;
        _feeApprovalExists = approvalCaseCard != null;
        // This parses as (exists && HasValue) ? Value : false. So no approval, or IsApproved of
        // null or false, gives false, and only IsApproved of true gives true.
        _feeApprovalExistsAndIsApproved = _feeApprovalExists && approvalCaseCard!.IsApproved.HasValue ? approvalCaseCard.IsApproved!.Value : false;
        // Chooses the warning text to match the state of DisableDelete above.
        _deleteText = _feeApprovalExists ?
            $"Godtgørelsesanmodning kan ikke slettes, da der findes en tilknyttet godkendelse."
            : "Vil du slette godtgørelsesanmodningen?";
    }

    /// <summary>
    /// The model argument is ignored. The deletion targets the ids of the case file and card that
    /// this component displays.
    /// </summary>
    async Task Delete(FeeSiteSurveyCaseCardModel model)
    {
        await CaseCardCrudApi.DeleteAsync(CaseFile.CaseFileId, CaseCard.CaseCardId);
    }
}
