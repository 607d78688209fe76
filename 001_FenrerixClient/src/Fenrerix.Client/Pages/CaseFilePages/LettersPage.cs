/*
 * Lists a case file's letters, loaded once through ILetterService after the base initialization.
 * Each row links to the letter's API URL in a new tab and shows the letter's creation time. An
 * info message replaces the list only when loading has finished and no letters exist. The header
 * and status messages render only while CaseFile is set.
 */
using System.Security.Claims;
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Fenrerix.Client.CaseCards;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.CaseFile;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Shared;
using BlazorHistory.Settings;
using Fenrerix.Client.Services;

namespace  Fenrerix.Client.Pages.CaseFilePages
{
    /// <summary>
    /// Both routes render this page; the second also carries a CaseCardId segment.
    /// </summary>
    [Route("/sager/{CaseFileNumber}/breve/")]
    [Route("/sager/{CaseFileNumber}/breve/{CaseCardId}")]
    [Layout(typeof(CaseFileLayout))]
    public class LettersPage : CaseFilePageBase
    {
        /// <summary>
        /// Page key passed to the base class for this tab.
        /// </summary>
        protected override string PageName { get; } = "breve";

        /// <summary>
        /// Starts empty so any render before the service call finishes shows no rows. It is then
        /// replaced by the list the service returns.
        /// </summary>
        private IList<LetterModel> _letters = new List<LetterModel>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (CaseFile != null)
            {
                builder.AddMarkupContent(0, "<div class=\"d-flex flex-row justify-content-between\"><h4>Breve</h4></div>");
                builder.OpenComponent<SytenexStatusMessageGroup>(1);
                builder.AddComponentParameter(2, "Messages", PageStatusMessages);
                builder.AddComponentParameter(3, "Page", this);
                builder.CloseComponent();
            }

            if (CaseFile != null)
            {
                // Together with CaseFileLoaded, this avoids showing the empty-state text before
                // loading completes.
                if (_letters.IsNullOrEmpty() && CaseFileLoaded)
                {
                    builder.OpenComponent<SytenexInfoMessage>(4);
                    builder.AddAttribute(5, "ChildContent", new RenderFragment(text =>
                        text.AddMarkupContent(6, "Her bliver der vist breve til skadelidte, når brevene er oprettet.")));
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenElement(7, "div");
                    builder.AddAttribute(8, "class", "border-top mb-2");

                    foreach (var letter in _letters)
                    {
                        builder.OpenElement(9, "div");
                        builder.AddAttribute(10, "class", "d-flex justify-content-between flex-fill flex-row border-bottom p-2");
                        // Keying the row on the letter object keeps DOM rows matched to letters
                        // when the list changes.
                        builder.SetKey(letter);

                        builder.OpenElement(11, "div");
                        builder.AddAttribute(12, "class", "d-flex flex-column justify-content-between flex-fill");
                        builder.OpenElement(13, "div");
                        builder.AddAttribute(14, "class", "case-file-title");

                        // The URL is built from the letter's own case file id and letter id,
                        // followed by a literal "true" segment. It is relative, so it resolves
                        // against the app's base URI.
                        var url = $"api/letters/{letter.CaseFileId}/{letter.LetterId}/true";
                        builder.OpenComponent<NavLink>(15);
                        builder.AddComponentParameter(16, "class", "fw-bold mb-0");
                        builder.AddComponentParameter(17, "href", url);
                        // Opens the letter in a new browser tab instead of navigating the app away
                        // from the case file.
                        builder.AddComponentParameter(18, "target", "_blank");
                        builder.AddAttribute(19, "ChildContent", new RenderFragment(title => title.AddContent(20, letter.Title)));
                        builder.CloseComponent();

                        builder.CloseElement();
                        builder.CloseElement();

                        builder.OpenElement(22, "div");
                        builder.AddAttribute(23, "class", "case-file-info flex-column-reverse d-flex gap-1 justify-content-between flex-fill  align-items-end");
                        builder.OpenElement(24, "div");
                        builder.AddContent(25, "Oprettet: ");
                        builder.OpenElement(26, "span");
                        builder.AddAttribute(27, "class", "fw-bold");
                        // The creation time is formatted with the app's shared date-and-time
                        // display helper.
                        builder.AddContent(28, DisplayDateExtensions.ToSytenexDateWithTime(letter.CreationDateTime));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.CloseElement();
                    }

                    builder.CloseElement();
                }
            }
        }

        /// <summary>
        /// The base call runs first so CaseFile is available for its id. Blazor runs this only once
        /// per component instance, so a parameter change that reuses the page does not reload the
        /// letters.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            _letters = await LetterService.GetLetters(CaseFile.CaseFileId);
        }

        /// <summary>
        /// The letter service is supplied by dependency injection.
        /// </summary>
        [Inject]
        private ILetterService LetterService {get; set;}
    }
}
