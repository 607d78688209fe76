/*
 * Renders a Blazor card showing a case's internal notes as HTML, with a spinner while the case
 * file loads, and a footer of add or edit commands, a show-more toggle and a last-edited label.
 * The card reads its notes from an explicit CaseCard or from the case file, and the TemporalAsOf
 * cascading value switches it into a read-only, always expanded historic mode. After each render,
 * a JavaScript module measures whether the notes span overflows. A change in that flag triggers
 * another render, which decides whether the show-more toggle appears.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.IdentityModel.Tokens;
using Microsoft.JSInterop;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.CaseFile;
using Fenrerix.Client.Shared.Timeline;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using System;
using System.Threading.Tasks;

namespace Fenrerix.Client.CaseCards;

public class InternalNotesDisplayCard : ComponentBase
{
    /// <summary>
    /// Scope attribute added to the rendered elements and embedded in the markup strings, so that
    /// the component's isolated CSS selectors match them.
    /// </summary>
    private const string CssScope = "b-gj8i158isk";

    private bool _isOverflowing;
    private ElementReference _notesElement;
    private IJSObjectReference _module;

    [Parameter]
    public bool ScrollToElement { get; set; }
    [Parameter]
    public CaseFileModel CaseFile { get; set; }
    [Parameter]
    public InternalNotesCaseCardModel CaseCard { get; set; }
    /// <summary>
    /// An explicitly passed CaseCard wins. Otherwise the card comes from the case file, and it is
    /// null when neither is set.
    /// </summary>
    InternalNotesCaseCardModel ActualCaseCard => CaseCard ?? CaseFile?.InternalNotesCaseCard;

    [CascadingParameter(Name = "TemporalAsOf")]
    public long? TemporalAsOf { get; set; }
    [CascadingParameter(Name = "CaseFileLoaded")]
    public bool CaseFileLoaded { get; set; }
    bool IsHistoricCard => TemporalAsOf.HasValue;

    [Inject]
    private IJSRuntime JsRuntime { get; set; }
    [Inject]
    private IModalService ModalService { get; set; }
    [Inject]
    private IInstructionsService InstructionsService { get; set; }

    public DelegateCommand AddCommand { get; } = new DelegateCommand();
    public DelegateCommand EditCommand { get; } = new DelegateCommand();

    bool _showMore { get; set; }
    string _id = "internenoter";
    private readonly string _instructionId = Guid.NewGuid().ToString("N");

    /// <summary>
    /// Shows "Ingen noter" when there is no card or comment. An empty comment becomes an empty
    /// string, and any other comment is converted to HTML by StringToString.
    /// </summary>
    private string NoteString => ActualCaseCard == null || ActualCaseCard.Comment == null ? "Ingen noter" : StringToString(ActualCaseCard.Comment);
    /// <summary>
    /// Null whenever NoteString would show the placeholder, or when the card has no last change
    /// transaction.
    /// </summary>
    private string LastEditedString => ActualCaseCard == null || ActualCaseCard.Comment == null ? null : ActualCaseCard?.LastChangeTransaction?.Timestamp.ToSytenexDateWithTime();

    /// <summary>
    /// Builds the tree by hand with fixed sequence numbers, which Blazor's diff uses to match
    /// frames between renders. Each number must stay tied to its source position and must not be
    /// computed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Historic cards are always expanded. With no expansion the class is null, so the
        // concatenations below just leave a trailing space.
        var expanded = _showMore | IsHistoricCard;
        var showMoreClass = expanded ? "show-more" : null;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card notes-card " + showMoreClass);
        builder.AddAttribute(2, CssScope);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "card-body pb-2");
        builder.AddAttribute(5, CssScope);

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "d-flex align-items-center justify-content-between border-bottom");
        builder.AddAttribute(8, CssScope);
        builder.AddMarkupContent(9, "<h6 class=\"overview-card-title fw-bold\" b-gj8i158isk>Sagsbehandleres noter</h6>");
        // The button panel is rendered for historic cards too, but the history button inside it
        // only appears for the current version.
        if (ActualCaseCard != null && CaseFileLoaded)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "button-panel align-items-center pb-2");
            builder.AddAttribute(12, CssScope);
            if (!IsHistoricCard)
            {
                builder.OpenElement(13, "button");
                builder.AddAttribute(14, "type", "button");
                builder.AddAttribute(15, "class", "btn p-0");
                builder.AddAttribute(16, "aria-label", "Vis historik");
                builder.AddAttribute(17, "data-bs-toggle", "tooltip");
                builder.AddAttribute(18, "title", "Vis historik");
                builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowHistory));
                builder.AddAttribute(20, CssScope);
                builder.AddMarkupContent(21, "<i class=\"fa-regular fa-clock-rotate-left\" b-gj8i158isk></i>");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();

        // Historic cards show their notes even before CaseFileLoaded is set. Otherwise a spinner
        // takes the place of the notes until loading completes.
        if (CaseFileLoaded || IsHistoricCard)
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "d-flex flex-column gap-2 p-2 notes-container pb-0 " + showMoreClass);
            builder.AddAttribute(24, CssScope);
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "fw-bold notes " + showMoreClass);
            builder.AddAttribute(27, CssScope);
            // The captured reference is read in OnAfterRenderAsync to measure overflow, so it is
            // only valid after a render.
            builder.AddElementReferenceCapture(28, element => _notesElement = element);
            // Cast to MarkupString, so the generated HTML is inserted as markup rather than as
            // escaped text.
            builder.AddContent(29, (MarkupString)NoteString);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "spinner-outer");
            builder.AddAttribute(32, CssScope);
            builder.OpenComponent<SytenexSpinner>(33);
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();

        // The footer with its commands and edit info only exists for the current, loaded version
        // of the card.
        if (!IsHistoricCard && CaseFileLoaded)
        {
            BuildFooter(builder);
        }

        builder.CloseElement();
    }

    private void BuildFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "d-flex align-items-center justify-content-between");
        builder.AddAttribute(36, CssScope);

        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "d-flex justify-content-start px-4 pb-3");
        builder.AddAttribute(39, CssScope);
        // Once expanded, the text may no longer overflow. Checking _showMore as well keeps the
        // "Vis mindre" button available to collapse it again.
        if (ActualCaseCard != null && !ActualCaseCard.Comment.IsNullOrWhiteSpace() && (_isOverflowing || _showMore))
        {
            builder.OpenElement(40, "button");
            builder.AddAttribute(41, "type", "button");
            builder.AddAttribute(42, "class", "btn btn-sm btn-link p-0");
            builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowMoreOrLess));
            builder.AddAttribute(44, CssScope);
            builder.OpenElement(45, "i");
            builder.AddAttribute(46, "class", "fa-regular " + (_showMore ? "fa-arrow-up" : "fa-arrow-down") + " me-2");
            builder.AddAttribute(47, CssScope);
            builder.CloseElement();
            builder.AddContent(48, _showMore ? "Vis mindre" : "Vis mere");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "d-flex justify-content-end px-3 pb-3");
        builder.AddAttribute(52, CssScope);
        // The command buttons are passed as ChildContent to CaseFileAuthorizeView, with
        // CaseFileRoles set to Caseworker.
        builder.OpenComponent<CaseFileAuthorizeView>(53);
        builder.AddComponentParameter(54, "CaseFileRoles", (CaseFileRole?)CaseFileRole.Caseworker);
        builder.AddAttribute(55, "ChildContent", (RenderFragment)BuildCommands);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        // Appears whenever a comment exists, even an empty one. The user name and timestamp may
        // render blank if there is no last change transaction.
        if (ActualCaseCard != null && ActualCaseCard.Comment != null)
        {
            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "class", "m-0 pt-0 pb-2 px-3 fw-light label d-flex justify-content-between align-items-center");
            builder.AddAttribute(77, CssScope);
            builder.OpenElement(78, "label");
            builder.AddAttribute(79, CssScope);
            builder.AddContent(80, "Sidst redigeret: ");
            builder.AddContent(81, ActualCaseCard?.LastChangeTransaction?.UserName);
            builder.AddContent(82, ", ");
            builder.AddContent(83, LastEditedString);
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// With no card, it renders the add command and its button. Otherwise it renders the edit
    /// command for the card's id. In each branch the command component and the button are given the
    /// same DelegateCommand instance.
    /// </summary>
    private void BuildCommands(RenderTreeBuilder builder)
    {
        if (ActualCaseCard == null)
        {
            builder.OpenComponent<SytenexNewCaseCardCommand<InternalNotesCaseCardModel, InternalNotesCaseCardForm>>(56);
            builder.AddComponentParameter(57, "Command", AddCommand);
            builder.AddComponentParameter(58, "DialogTitle", "Tilføj sagsbehandleres noter");
            builder.CloseComponent();
            builder.OpenComponent<SytenexCommandButton>(59);
            builder.AddComponentParameter(60, "class", "btn btn-primary btn-sm");
            builder.AddComponentParameter(61, "Command", (ICommand)AddCommand);
            builder.AddAttribute(62, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(63, "<i class=\"fa-duotone fa-pencil\" b-gj8i158isk></i>\r\n                            ");
                content.AddMarkupContent(64, "<span b-gj8i158isk>Tilføj noter</span>");
            }));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<SytenexEditCaseCardCommand<InternalNotesCaseCardModel, InternalNotesCaseCardForm>>(65);
        builder.AddComponentParameter(66, "Command", EditCommand);
        builder.AddComponentParameter(67, "CaseCardId", (Guid?)ActualCaseCard.CaseCardId);
        builder.AddComponentParameter(68, "DialogTitle", "Redigér sagsbehandleres noter");
        builder.CloseComponent();
        builder.OpenComponent<SytenexCommandButton>(69);
        builder.AddComponentParameter(70, "class", "btn btn-primary btn-sm");
        builder.AddComponentParameter(71, "Command", (ICommand)EditCommand);
        builder.AddAttribute(72, "ChildContent", (RenderFragment)(content =>
        {
            content.AddMarkupContent(73, "<i class=\"fa-duotone fa-pencil\" b-gj8i158isk></i>\r\n                            ");
            content.AddMarkupContent(74, "<span b-gj8i158isk>Redigér noter</span>");
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs once, so _id reflects the card present at initialization and is not recomputed if
    /// parameters change later.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (ActualCaseCard != null)
        {
            _id = IsHistoricCard ? "_HistoricCardId" : $"_{ActualCaseCard.CaseCardId}";
        }

        await base.OnInitializedAsync();
    }
    /// <summary>
    /// The JS module is imported lazily on the first render and then reused. Later renders only
    /// repeat the overflow measurement.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_module == null)
        {
            _module = await JsRuntime.InvokeAsync<IJSObjectReference>("import", "./CaseCards/InternalNotesDisplayCard.razor.js");
        }

        var wasOverflowing = _isOverflowing;
        if (_module != null)
        {
            _isOverflowing = await _module.InvokeAsync<bool>("isOverflown", _notesElement);
        }

        // StateHasChanged is called only when the flag flips. Calling it every time would
        // re-render and re-enter this method endlessly.
        if (wasOverflowing != _isOverflowing)
        {
            StateHasChanged();
        }
    }

    /// <summary>
    /// Opens the TimelineModal with the case file id, card id and card header. It reads CaseFile
    /// and ActualCaseCard directly, because the button is only rendered when a card exists.
    /// </summary>
    protected async Task ShowHistory()
    {
        var modalOptions = new ModalOptions { };
        var modalParameters = new ModalParameters
        {
            { "CaseFileId", CaseFile.CaseFileId },
            { "CaseCardId", ActualCaseCard.CaseCardId },
            { "Description", ActualCaseCard.CaseCardHeader }
        };
        ModalService.Show<TimelineModal>("", modalParameters, modalOptions);
    }

    void ShowMoreOrLess()
    {
        // The flipped flag takes effect through the re-render that Blazor performs after an
        // EventCallback handler completes.
        _showMore = !_showMore;
    }

    /// <summary>
    /// Called only when a comment is present. Empty input returns an empty string, without calling
    /// GenerateHtmlString.
    /// </summary>
    private static string StringToString(string val)
    {
        if (val.IsNullOrEmpty())
        {
            return "";
        }

        return val.GenerateHtmlString();
    }
}
