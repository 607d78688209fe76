/*
 * Shows a notification badge and list, loading the newest notifications and a total count from the
 * notification service on first initialization and again whenever the service raises
 * NotificationsChanged. Each load first asks JavaScript through getOnlineStatus and skips the
 * fetch while offline, keeping the previous list and count. The handler is attached after the
 * first load and detached in Dispose, so disposal is what stops further updates.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Fenrerix.Client.Services;
using Fenrerix.Shared;

namespace Fenrerix.Client.Shared.Notification
{
    public partial class NotificationComponent : IDisposable
    {
        [Inject]
        private IJSRuntime JsRuntime { get; set; }

        [Inject] private NavigationManager _navigationManager { get; set; }

        private IList<NotificationInfo> _notifications = new List<NotificationInfo>();

        [Inject] private INotificationService _notificationService { get; set; }

        private int NotificationCount;

        /// <summary>
        /// Caps the badge text: a count of 42 shows as "42", and 150 shows as "99+".
        /// </summary>
        private string StringCount
        {
            get
            {
                if (NotificationCount <= 99)
                    return NotificationCount.ToString();

                return "99+";
            }
        }

        protected override async Task OnInitializedAsync()
        {
            await GetNotifications();

            // Subscribed only after the first fetch, so a change raised during that fetch triggers
            // no reload.
            _notificationService.NotificationsChanged += NotificationChanged;

            await base.OnInitializedAsync();
        }

        private async Task GetNotifications()
        {
            var isOnline = await JsRuntime.InvokeAsync<bool>("getOnlineStatus");

            if (isOnline)
            {
                var newInfos = await _notificationService.GetNewestNotificationsAsync();

                _notifications = newInfos.NewestNotificationInfos;
                NotificationCount = newInfos.TotalNotificationCount;
            }
        }

        /// <summary>
        /// Raised by the service rather than by a UI event, so StateHasChanged is needed to
        /// re-render with the reloaded data.
        /// </summary>
        private async void NotificationChanged(object sender, EventArgs e)
        {
            await GetNotifications();

            StateHasChanged();
        }

        public void Dispose()
        {
            _notificationService.NotificationsChanged -= NotificationChanged;
        }

        private static string GetHref(NotificationInfo notification)
        {
            var page = NotificationTypeResolver.GetPage(notification.NotificationType);
            // The entity id is appended only when present and the page is not "overblik"; case 123
            // with entity 7 on page p gives "sager/123/p/7".
            var id = notification.EntityId.HasValue && page != "overblik" ? $"/{notification.EntityId}" : "";
            return $"sager/{notification.CaseFileNumber}/{page}{id}";
        }
    }
}
