/*
 * Lists the review case cards of the current case file and lets case-file supervisors add a new
 * review. The Add dropdown item and the SytenexNewCaseCardCommand component at the end both work
 * through the single AddReviewCommand object. The case card locator, the case file and this page's
 * notification list are cascaded as fixed values to every review card. OnParametersSetAsync takes
 * this page's notification list out of PageNotificationsDict by page name, then runs the base
 * class's parameter handling.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.CaseCards;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.CaseFile;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;
using Fenrerix.Shared;
using System.Collections;

namespace Fenrerix.Client.Pages.CaseFilePages;

[Authorize(Roles = "Supervisor,CaseWorker,CentralAssessor")]
[Layout(typeof(CaseFileLayout))]
[Route("/sager/{CaseFileNumber}/tilsyn/")]
[Route("/sager/{CaseFileNumber}/tilsyn/{CaseCardId}")]
public class ReviewPage : CaseFilePageBase
{
    /// <summary>
    /// Starts as an empty list so the cascade below never carries null. It is replaced only when
    /// PageNotificationsDict has an entry for PageName; otherwise the previous list stays.
    /// </summary>
    private IList<NotificationInfo> _pageNotifications = new List<NotificationInfo>();
    /// <summary>
    /// Must remain one instance: the dropdown item calls its Execute, and the new-card component at
    /// the bottom receives the same object as Command.
    /// </summary>
    public DelegateCommand AddReviewCommand = new DelegateCommand();
    /// <summary>
    /// Key used to look up this page's notifications in PageNotificationsDict.
    /// </summary>
    protected override string PageName { get; } = "tilsyn";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (CaseFile != null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-row justify-content-between");
            builder.AddMarkupContent(2, "<h4>Tilsyn</h4>\r\n\r\n        ");
            builder.OpenComponent<CaseFileAuthorizeView>(3);
            // Only users holding the case-file supervisor role see the Add dropdown.
            builder.AddComponentParameter(4, "CaseFileRoles", (CaseFileRole?)CaseFileRole.SuperVisor);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(authorized =>
            {
                authorized.OpenComponent<SytenexDropdownButton>(6);
                authorized.AddComponentParameter(7, "Text", "Tilføj...");
                authorized.AddAttribute(8, "ChildContent", (RenderFragment)(dropdown =>
                {
                    dropdown.OpenComponent<SytenexCommandDropdownItem>(9);
                    dropdown.AddComponentParameter(10, "Execute", new Func<Task>(AddReviewCommand.Execute));
                    dropdown.AddComponentParameter(11, "CanExecute", true);
                    dropdown.AddAttribute(12, "ChildContent", (RenderFragment)(item => item.AddContent(13, "Tilsyn")));
                    dropdown.CloseComponent();
                }));
                authorized.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(14, "\r\n    ");
            builder.OpenComponent<SytenexStatusMessageGroup>(15);
            builder.AddComponentParameter(16, "Messages", PageStatusMessages);
            builder.AddComponentParameter(17, "Page", (CaseFilePageBase)this);
            builder.CloseComponent();
        }

        builder.OpenComponent<CascadingValue<CaseCardLocator>>(18);
        builder.AddComponentParameter(19, "Value", CaseCardLocator);
        builder.AddComponentParameter(20, "IsFixed", true);
        builder.AddAttribute(21, "ChildContent", (RenderFragment)(locatorContent =>
        {
            locatorContent.OpenComponent<CascadingValue<Fenrerix.Models.CaseFileModel>>(22);
            locatorContent.AddComponentParameter(23, "Value", CaseFile);
            locatorContent.AddComponentParameter(24, "IsFixed", true);
            locatorContent.AddAttribute(25, "ChildContent", (RenderFragment)(caseFileContent =>
            {
                caseFileContent.OpenComponent<CascadingValue<IList<NotificationInfo>>>(26);
                caseFileContent.AddComponentParameter(27, "Value", _pageNotifications);
                // With IsFixed, cards receive this list once and are not notified when
                // _pageNotifications is later pointed at a different list.
                caseFileContent.AddComponentParameter(28, "IsFixed", true);
                caseFileContent.AddAttribute(29, "ChildContent", (RenderFragment)(cards =>
                {
                    if (CaseFile != null)
                    {
                        // The info text needs both an empty review list and CaseFileLoaded, so it
                        // does not show while the case file is still loading.
                        if (CaseFile.ReviewCaseCards.IsNullOrEmpty() && CaseFileLoaded)
                        {
                            cards.OpenComponent<SytenexInfoMessage>(30);
                            cards.AddAttribute(31, "ChildContent", (RenderFragment)(info =>
                                info.AddMarkupContent(32, "Her bliver tilsyn vist, når sekretariatet foretager tilsyn med en sag.")));
                            cards.CloseComponent();
                        }

                        foreach (var reviewCard in CaseFile.ReviewCaseCards)
                        {
                            cards.OpenComponent<ReviewDisplayCard>(33);
                            cards.AddComponentParameter(34, "CaseCard", reviewCard);
                            // The value comes from the base class's ScrollToElement for this
                            // card's id.
                            cards.AddComponentParameter(35, "ScrollToElement", ScrollToElement(reviewCard.CaseCardId));
                            // Keying on the card object lets the renderer keep each
                            // ReviewDisplayCard paired with its own card when cards are added or
                            // reordered.
                            cards.SetKey(reviewCard);
                            cards.CloseComponent();
                        }
                    }
                }));
                caseFileContent.CloseComponent();
            }));
            locatorContent.CloseComponent();
        }));
        builder.CloseComponent();

        if (CaseFile != null)
        {
            // Added only when CaseFile is set, matching the condition on the dropdown that drives
            // AddReviewCommand.
            builder.OpenComponent<SytenexNewCaseCardCommand<ReviewCaseCardModel, ReviewCaseCardForm>>(36);
            builder.AddComponentParameter(37, "Command", AddReviewCommand);
            builder.AddComponentParameter(38, "DialogTitle", "Tilføj tilsyn");
            builder.CloseComponent();
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        // Håndter eventuelle notifikationer for siden
        if (PageNotificationsDict.TryGetValue(PageName, out var pageNotifications))
        {
            _pageNotifications = pageNotifications;
        }
        await base.OnParametersSetAsync();
    }
}
