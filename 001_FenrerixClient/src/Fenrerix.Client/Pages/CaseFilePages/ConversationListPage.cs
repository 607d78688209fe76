/*
 * Shows the conversations of a case file and lets the case parties start a new one. On every
 * parameter set, the page's notifications are looked up by page name and cascaded to the rendered
 * children. The conversations are fetched once during initialization through the conversation
 * service. A new conversation is created through a modal seeded with the case file id; when the
 * modal is confirmed, the app navigates to the new conversation using the id the modal returns.
 * The empty-state hint only appears once loading has finished and no conversations came back.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Fenrerix.Client.Commands;
using Fenrerix.Client.CaseCards;
using Fenrerix.Client.Pages.CaseFilePages.Conversation;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.CaseFile;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;
using Fenrerix.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Net.Http;
using CaseFileModel = Fenrerix.Models.CaseFileModel;

namespace Fenrerix.Client.Pages.CaseFilePages
{
    [Layout(typeof(CaseFileLayout))]
    [Route("/sager/{CaseFileNumber}/beskeder/")]
    public class ConversationListPage : CaseFilePageBase
    {
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private IConversationService ConversationService { get; set; } = default!;

        /// <summary>
        /// Used as the key into PageNotificationsDict, so it has to match the key the notifications
        /// are stored under.
        /// </summary>
        protected override string PageName { get; } = "beskeder";

        private IList<ConversationInfo> _conversations = new List<ConversationInfo>();

        private IList<NotificationInfo> _pageNotifications = new List<NotificationInfo>();
        /// <summary>
        /// Stays false until the conversation fetch returns, which keeps the empty-state hint from
        /// flashing while the list is still empty during loading.
        /// </summary>
        private bool _isInitialized;

        protected override async Task OnParametersSetAsync()
        {
            // If the dictionary has no entry for this page, the previous list is kept, which
            // starts out empty.
            if (PageNotificationsDict.TryGetValue(PageName, out var pageNotifications)) _pageNotifications = pageNotifications;
            await base.OnParametersSetAsync();
        }

        protected override async Task OnInitializedAsync()
        {
            // CaseFile is read right after this call, so the base initialization must leave it set
            // or the next line throws.
            await base.OnInitializedAsync();
            
            _conversations = await ConversationService.GetConversations(CaseFile.CaseFileId);
            _isInitialized = true;
        }

        private async Task AddNew()
        {
            var createConversation = new CreateConversationModel
            {
                CaseFileId = CaseFile.CaseFileId
            };
            // Only the case file id is preset; everything else in the new conversation is filled
            // in by the modal.
            await ShowEditModal(createConversation);
        }

        private async Task ShowEditModal(CreateConversationModel createConversation)
        {
            var options = new ModalOptions();
            var parameters = new ModalParameters();
            parameters.Add("Conversation", createConversation);
            parameters.Add("UserRole", CaseFile.CaseFileRole);

            // Show returns at once; its Result task completes only when the user closes the modal.
            var resultTask = ModalService.Show<ConversationModal>("", parameters, options).Result;
            var result = await resultTask;

            if (result.Cancelled == false)
            {
                // The modal must put the new conversation's Guid in Data when it is not cancelled;
                // the unboxing cast throws for any other type.
                var newId = (Guid) result.Data;
                // Relative URL resolved against the app base; for case 1234 it gives
                // sager/1234/beskeder/<new id>, the single-conversation page.
                NavigationManager.NavigateTo($"sager/{CaseFile.CaseFileNumber}/beskeder/{newId}");
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // IsFixed tells Blazor the cascaded list will not change, so descendants do not
            // subscribe to updates of this value.
            __builder.OpenComponent<CascadingValue<IList<NotificationInfo>>>(0);
            __builder.AddComponentParameter(1, "Value", _pageNotifications);
            __builder.AddComponentParameter(2, "IsFixed", true);
            __builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(__builder2 =>
            {
                if (CaseFile != null)
                {
                    __builder2.OpenElement(4, "div");
                    __builder2.AddAttribute(5, "class", "d-flex flex-row justify-content-between");
                    __builder2.AddMarkupContent(6, "<h4>Beskeder</h4>\r\n\r\n            ");
                    __builder2.OpenComponent<CaseFileAuthorizeView>(7);
                    // The three roles are combined as flags into one value for
                    // CaseFileAuthorizeView, which wraps the new-message button.
                    __builder2.AddComponentParameter(8, "CaseFileRoles",
                        (CaseFileRole?)(CaseFileRole.InjuredParty | CaseFileRole.Caseworker | CaseFileRole.LocalAssessor));
                    __builder2.AddAttribute(9, "ChildContent", (RenderFragment)(__builder3 =>
                    {
                        __builder3.OpenElement(10, "button");
                        __builder3.AddAttribute(11, "class", "btn btn-primary");
                        __builder3.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNew));
                        __builder3.AddMarkupContent(13, "<i class=\"fa-regular fa-plus\"></i> Ny besked");
                        __builder3.CloseElement();
                    }));
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                    __builder2.OpenElement(14, "div");
                    __builder2.AddAttribute(15, "class", "d-flex flex-column gap-4");
                    // All three must hold: an empty list alone is not enough, because the list is
                    // also empty before the fetch completes.
                    if (_conversations.IsNullOrEmpty() && CaseFileLoaded && _isInitialized)
                    {
                        __builder2.OpenComponent<SytenexInfoMessage>(16);
                        __builder2.AddAttribute(17, "ChildContent", (RenderFragment)(__builder3 =>
                        {
                            __builder3.AddMarkupContent(18, "Her bliver beskeder vist mellem skadelidte, sagsbehandler og/eller taksator. Du kan sende en ny besked ved at klikke på \"+ Ny besked\".");
                        }));
                        __builder2.CloseComponent();
                    }
                    else
                    {
                        // Before loading finishes this loops over the initial empty list and
                        // renders nothing.
                        foreach (var convo in _conversations)
                        {
                            __builder2.OpenComponent<ConversationDisplayCard>(19);
                            __builder2.AddComponentParameter(20, "Conversation", convo);
                            // Counts this page's notifications whose EntityId equals the
                            // conversation id; for example, two matching notifications give the
                            // card a count of 2.
                            __builder2.AddComponentParameter(21, "NotificationCount",
                                _pageNotifications.Count(x => x.EntityId == convo.ConversationId));
                            // Keying by the conversation object keeps each card instance tied to
                            // its item when the list is replaced or reordered.
                            __builder2.SetKey(convo);
                            __builder2.CloseComponent();
                        }
                    }
                    __builder2.CloseElement();
                }
            }));
            __builder.CloseComponent();
        }
    }
}
