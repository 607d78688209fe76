/*
 * Renders a read-only complaint case card inside the shared DisplayCard wrapper. It shows the
 * external case number, the complaint start and end dates, and the comment. Unless the card is
 * historic, an action area for the Administrator case-file role adds a delete/edit command
 * component and an edit button, and both use the same EditCommand instance. A deletion reaches
 * Delete through an event callback, and Delete calls the injected CRUD API with the bound case
 * file and card ids.
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.CaseFile;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.CaseCards;

/// <summary>
/// CaseCard, CaseFile and IsHistoricCard are not declared here, so they come from the
/// CaseCardComponent base; this class adds the markup and the delete call.
/// </summary>
public class ComplaintDisplayCard : CaseCardComponent<ComplaintCaseCardModel>
{
    [Inject]
    private ICaseCardCrudApi<ComplaintCaseCardModel> CaseCardCrudApi { get; set; } = null!;
    /// <summary>
    /// The delete/edit component and the edit button both receive this one instance, so they share
    /// a single command.
    /// </summary>
    public DelegateCommand EditCommand = new();

    #region HTML

    /// <summary>
    /// Each builder call carries an integer sequence number that Blazor uses to diff render trees,
    /// so a new element needs a new, unused number rather than a reused one.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Fenrerix.Client.CaseCards.DisplayCard>(0);
        __builder.AddComponentParameter(1, "CaseCard", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Fenrerix.Models.CaseCards.CaseCardModel>(CaseCard));
        // Sets the wrapper's EnableAttachmentModificationAfterCaseClosed flag to true; the
        // creditor card below does not pass this parameter.
        __builder.AddComponentParameter(2, "EnableAttachmentModificationAfterCaseClosed", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
        __builder.AddAttribute(3, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenElement(4, "div");
            __builder2.AddAttribute(5, "class", "d-flex flex-column gap-2");

            __builder2.OpenElement(6, "div");
            __builder2.AddAttribute(7, "class", "row");

            __builder2.OpenComponent<SytenexDisplayField>(8);
            __builder2.AddComponentParameter(9, "class", "col-4");
            __builder2.AddComponentParameter(10, "Label", "Eksternt sagsnummer");
            __builder2.AddAttribute(11, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(12, CaseCard.ExternalCaseFileNumber)));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(13, "\r\n            ");

            __builder2.OpenComponent<SytenexDisplayField>(14);
            __builder2.AddComponentParameter(15, "class", "col-4");
            __builder2.AddComponentParameter(16, "Label", "Klage oprettet");
            // The null-conditional call yields null when ComplaintStart is unset, so the field
            // renders empty instead of throwing.
            __builder2.AddAttribute(17, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(18, CaseCard.ComplaintStart?.ToSytenexDate())));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(19, "\r\n            ");

            __builder2.OpenComponent<SytenexDisplayField>(20);
            __builder2.AddComponentParameter(21, "class", "col-4");
            __builder2.AddComponentParameter(22, "Label", "Klage afsluttet");
            // Same as the start date: a null ComplaintEnd, such as on a complaint that is still
            // open, shows an empty field.
            __builder2.AddAttribute(23, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(24, CaseCard.ComplaintEnd?.ToSytenexDate())));
            __builder2.CloseComponent();

            __builder2.CloseElement();
            __builder2.AddMarkupContent(25, "\r\n        ");

            __builder2.OpenComponent<SytenexDisplayField>(26);
            __builder2.AddComponentParameter(27, "class", "col-12");
            __builder2.AddComponentParameter(28, "Label", "Kommentar");
            __builder2.AddAttribute(29, "ChildContent", (RenderFragment)(__builder3 =>
            {
                __builder3.OpenComponent<SytenexLineDelimitedText>(30);
                __builder3.AddComponentParameter(31, "Value", CaseCard.Comment);
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();

            // Historic cards get no action area at all, so only current cards can be edited or
            // deleted from this view.
            if (!IsHistoricCard)
            {
                __builder2.OpenComponent<CaseFileAuthorizeView>(32);
                // The buttons are wrapped in an authorize view for the Administrator role, while
                // the creditor card uses the Caseworker role for its buttons.
                __builder2.AddComponentParameter(33, "CaseFileRoles", (CaseFileRole?)CaseFileRole.Administrator);
                __builder2.AddAttribute(34, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenElement(35, "div");
                    __builder3.AddAttribute(36, "class", "d-flex justify-content-end");

                    __builder3.OpenComponent<SytenexDeleteCaseCardCommand<ComplaintCaseCardModel, ComplaintCaseCardForm>>(37);
                    __builder3.AddComponentParameter(38, "Command", EditCommand);
                    __builder3.AddComponentParameter(39, "CaseCardId", (Guid?)CaseCard.CaseCardId);
                    __builder3.AddComponentParameter(40, "DialogTitle", "Redigér klage");
                    __builder3.AddComponentParameter(41, "Delete", EventCallback.Factory.Create<ComplaintCaseCardModel>(this, Delete));
                    __builder3.AddComponentParameter(42, "DeleteButtonText", "Slet klage");
                    __builder3.AddComponentParameter(43, "DeleteWarningText", "Vil du slette klagen?");
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(44, "\r\n                    ");

                    __builder3.OpenComponent<SytenexCommandButton>(45);
                    __builder3.AddComponentParameter(46, "class", "btn btn-primary");
                    __builder3.AddComponentParameter(47, "Command", (ICommand)EditCommand);
                    __builder3.AddAttribute(48, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.AddMarkupContent(49, "<i class=\"fa-duotone fa-pencil\"></i>\r\n                        ");
                        __builder4.AddMarkupContent(50, "<span>Redigér</span>");
                    }));
                    __builder3.CloseComponent();

                    __builder3.CloseElement();
                }));
                __builder2.CloseComponent();
            }

            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
    }

    #endregion

    #region Code

    /// <summary>
    /// Deletes by the ids of the bound CaseFile and CaseCard, awaiting the API call to completion.
    /// </summary>
    private async Task Delete(ComplaintCaseCardModel model)
    {
        await CaseCardCrudApi.DeleteAsync(CaseFile.CaseFileId, CaseCard.CaseCardId);
    }

    #endregion
}
