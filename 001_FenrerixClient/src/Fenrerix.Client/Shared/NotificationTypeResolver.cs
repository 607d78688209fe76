/*
 * Maps each notification type to the short name of the page where it is shown, and answers the
 * reverse question, which types belong to a given page. A static constructor builds the reverse
 * lookup once by running every enum value through GetPage and grouping the values by page name.
 * ForPage then only reads that dictionary, so GetPage is the single source both lookups rest on.
 */
using Fenrerix.Domain.Core;

namespace Fenrerix.Client.Shared
{
    /// <summary>
    /// Helper class for resolving what page a notification type concerns.
    /// </summary>
    public static class NotificationTypeResolver
    {
        /// <summary>
        /// Page name to the notification types shown on that page. Filled once by the static
        /// constructor and only read afterwards.
        /// </summary>
        private static readonly IDictionary<string, IList<NotificationType>> Pages;

        /// <summary>
        /// Static constructor builds a dictionary of all notifications in all pages.
        /// </summary>
        static NotificationTypeResolver()
        {
            Pages = new Dictionary<string, IList<NotificationType>>();
            // Enum.GetValues returns values ordered by their underlying number, so each page's
            // list follows that order.
            foreach(NotificationType notificationType in Enum.GetValues(typeof(NotificationType)))
            {
                // Every enum member must have an arm in GetPage. An unmatched value makes the
                // switch throw, which fails the whole type's initialization.
                var page = GetPage(notificationType);
                // Groups types by page. For example, RemedyRequestedVisitEstimate and
                // RemedyRequestedVisitPriceList both land in the "taksation" list.
                if (Pages.TryGetValue(page, out var types))
                {
                    types.Add(notificationType);
                }
                else
                {
                    Pages.Add(page, new List<NotificationType> { notificationType });
                }
            }
        }

        /// <summary>
        /// Get types of notifications which should be displayed on a specified page. 
        /// </summary>
        public static IList<NotificationType> ForPage(string pageName)
        {
            // The list returned is the one stored in the dictionary itself, so changes a caller
            // makes to it affect later calls for that page.
            if (Pages.TryGetValue(pageName, out var notificationTypes))
                return notificationTypes;
            // An unknown page, including "", gets a new empty list rather than null.
            return new List<NotificationType>();
        }

        /// <summary>
        /// Get page for which a notification type should be displayed.
        /// </summary>
        public static string GetPage(NotificationType? notificationType)
        {
            // Null maps to "", which no notification type in the dictionary uses, so ForPage("")
            // yields an empty list.
            if (notificationType == null) return "";
            // The switch has no default arm, so a value that is not listed throws
            // SwitchExpressionException. Several pages, such as "parter" and "taksation", collect
            // more than one type.
            return notificationType switch
            {
                NotificationType.RemedyRequestedUnspecified => "parter",
                NotificationType.RemedyRequestedEstimate => "parter",
                NotificationType.RemedyRequestedAppraisal => "parter",
                NotificationType.RemedyRequestedVisitEstimate => "taksation",
                NotificationType.RemedyRequestedVisitPriceList => "taksation",
                NotificationType.RemedyRequestedComments => "partshoering",
                NotificationType.RemedyRequestedExemptionRequirement => "afgoerelser",
                NotificationType.RemedyRequestedExemptionEverything => "afgoerelser",
                NotificationType.RemedyRequestedExemptionNone => "afgoerelser",
                NotificationType.RemedyRequestedReconsideration => "anmeldelse",
                NotificationType.RemedyRequestedVisitPayments => "taksation",
                NotificationType.RemedyRequestedAmendment => "udbetalinger",
                NotificationType.RemedyRequestedEstimateIncompleteItems => "overblik",
                NotificationType.RemedyRequestedTotalLoss => "taksation",
                NotificationType.RemedyRequestedExemption => "taksation",
                NotificationType.InsuranceCompanyRegistration => "tilsyn",
                NotificationType.PostalExpense => "godtgoerelser",
                NotificationType.TravelExpense => "godtgoerelser",
                NotificationType.MileageExpense => "godtgoerelser",
                NotificationType.TelephoneExpense => "godtgoerelser",
                NotificationType.LossOfEarnings => "godtgoerelser",
                NotificationType.AdvisorExpense => "godtgoerelser",
                NotificationType.ExpertExpense => "godtgoerelser",
                NotificationType.OtherExpense => "godtgoerelser",
                NotificationType.ElectricityDistributionCompany => "parter",
                NotificationType.DechomentsCompetentAuthority => "partshoering",
                NotificationType.GeoDataLoverCompetentAuthorityy => "beskeder",
                NotificationType.AttachmentProtectedLoss => "anmeldelse",
                NotificationType.RemedyRequestedExemptionNumbered => "dispensation",
                NotificationType.RemedyRequestedExemptionUnnumbered => "dispensation",
                NotificationType.RemedyRequestedExemptionDesignatedPreservationArea => "parter",
                NotificationType.RemedyRequestedVisitPriceListEstimate => "taksation",
                NotificationType.RemedyRequestedVisitPriceListOnly => "taksation",
                NotificationType.RemedyRequestedResponse => "partshoering",
                NotificationType.RemedyResponded => "partshoering",
                NotificationType.RemedyRequestedItemApproval => "afgoerelser",
                NotificationType.RemedyRequestedEstimateAgain => "taksation",
                NotificationType.RemedyRequestedComment => "omkostninger",
                NotificationType.RemedySent => "partshoering"
            };
        }


    }
}
