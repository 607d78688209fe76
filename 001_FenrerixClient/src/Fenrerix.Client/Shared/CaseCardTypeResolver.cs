/*
 * Links every CaseCardType to the page key it belongs to and to the component type that displays
 * it. GetPage holds the card-to-page mapping, and the static constructor runs each enum value
 * through it once to build Pages, a lookup from page key to the cards shown there. ForPage reads
 * that lookup and gives an empty list for any key without cards. Cards that map to an empty key,
 * such as Reports and Bbr, are grouped under "". GetDisplayCaseCardType chooses the display
 * component separately and returns null for cards that have none.
 */
using Fenrerix.Client.CaseCards;
using Fenrerix.Client.CaseCards.Reports;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards.Reports;

namespace Fenrerix.Client.Shared;

public static class CaseCardTypeResolver
{
    /// <summary>
    /// Built once, when the type is first used. ForPage hands out these stored lists themselves, so
    /// a caller that changes a returned list changes the result of every later call for that page.
    /// </summary>
    private static readonly IDictionary<string, IList<CaseCardType>> Pages;
    static CaseCardTypeResolver()
    {
        Pages = new Dictionary<string, IList<CaseCardType>>();
        // Within each page the cards stay in the order Enum.GetValues gives them.
        foreach (CaseCardType x in Enum.GetValues(typeof(CaseCardType)) )
        {
            // GetPage's switch has no default arm, so an enum value added without a mapping throws
            // here, inside the static constructor, and the whole class becomes unusable.
            var type = GetPage(x);
            // The first card for a page key creates its list, and later cards for the same key are
            // appended to it.
            if (Pages.TryGetValue(type, out var cards))
            {
                cards.Add(x);
                continue;
            }
            
            Pages.Add(type, new List<CaseCardType> { x });
        }
    }
    
    public static IList<CaseCardType> ForPage(string pageName)
    {
        // For example, "parter" gives the five cards mapped to it (InjuredParty, Caseworker,
        // LocalAssessor, Creditor, Representative), and "" gives Reports and Bbr.
        if (Pages.TryGetValue(pageName, out var ccType)) return ccType;
        // A key with no cards gets a new empty list on each call, so nothing the caller does to it
        // affects the lookup.
        return new List<CaseCardType>(); 
    }

    public static string GetPage(CaseCardType? caseCardType)
    {
        // Null gives the same empty key that Reports and Bbr map to.
        if (caseCardType == null)
            return "";
        // Several cards share a page: "taksation" gathers the assessment, inspection and
        // event-report cards, and "godtgoerelser" gathers every fee card together with its
        // approval.
        return caseCardType switch
        {
            CaseCardType.LeadInsurance => "anmeldelse",
            CaseCardType.LossEvent => "anmeldelse",
            CaseCardType.InjuredParty => "parter",
            CaseCardType.DamageLocation => "anmeldelse",
            CaseCardType.DamagedObject => "anmeldelse",
            CaseCardType.Caseworker => "parter",
            CaseCardType.LocalAssessor => "parter",
            CaseCardType.Creditor => "parter",
            CaseCardType.DamageAssessment => "taksation",
            CaseCardType.InspectionAppointment => "taksation",
            CaseCardType.FloodEventReport => "taksation",
            CaseCardType.StormSurgeEventReport => "taksation",
            CaseCardType.DroughtEventReport => "taksation",
            CaseCardType.TerrorEventReport => "taksation",
            CaseCardType.SiteSurvey => "taksation",
            CaseCardType.SupervisoryApproval => "afgoerelser",
            CaseCardType.CaseWorkerAssessmentApproval => "afgoerelser",
            CaseCardType.CaseCompletion => "afgoerelser",
            CaseCardType.InjuredPartyAssessmentHearing => "partshoering",
            CaseCardType.InjuredPartyAssessmentHearingApproval => "partshoering",
            CaseCardType.Expense => "omkostninger",
            CaseCardType.Reimburse => "udbetalinger",
            CaseCardType.Reports => "",
            CaseCardType.Bbr => "",
            CaseCardType.Attachments => "anmeldelse",
            CaseCardType.Review => "tilsyn",
            CaseCardType.FeeLocalAssessor => "godtgoerelser",
            CaseCardType.FeeCaseFile => "godtgoerelser",
            CaseCardType.FeeReview => "godtgoerelser",
            CaseCardType.Complaint => "klager",
            CaseCardType.Representative => "parter",
            CaseCardType.FeeLocalAssessorApproval => "godtgoerelser",
            CaseCardType.FeeCaseFileApproval => "godtgoerelser",
            CaseCardType.FeeReviewApproval => "godtgoerelser",
            CaseCardType.FeeSiteSurvey => "godtgoerelser",
            CaseCardType.FeeSiteSurveyApproval => "godtgoerelser",
            CaseCardType.AdditionalInformation => "anmeldelse",
            CaseCardType.DispensationRequest => "dispensation",
            CaseCardType.DispensationApproval => "dispensation",
            CaseCardType.InternalNotes => "overblik",
        };
    }

    /// <summary>
    /// Hvilke sagskort skal vises i sagsoverblik
    /// </summary>
    public static Type? GetDisplayCaseCardType(CaseCardType ccType)
    {
        // Flood and storm surge reports share the generic WaterEventReportDisplayCard, closed over
        // their own model types. Cards with no arm here, Reports and Bbr, fall to the default and
        // get null, so callers must handle a missing display type.
        return ccType switch
        {
            CaseCardType.CaseWorkerAssessmentApproval => typeof(CaseWorkerAssessmentApprovalDisplayCard),
            CaseCardType.CaseCompletion => typeof(CaseCompletionDisplayCard),
            CaseCardType.DamageAssessment => typeof(DamageAssessmentDisplayCard),
            CaseCardType.Expense => typeof(ExpenseDisplayCard),
            CaseCardType.LossEvent => typeof(LossEventDisplayCard),
            CaseCardType.Reimburse => typeof(ReimburseDisplayCard),
            CaseCardType.DroughtEventReport => typeof(DroughtEventReportDisplayCard),
            CaseCardType.FloodEventReport => typeof(WaterEventReportDisplayCard<FloodEventReportCaseCardModel>),
            CaseCardType.StormSurgeEventReport => typeof(WaterEventReportDisplayCard<StormSurgeEventReportCaseCardModel>),
            CaseCardType.TerrorEventReport => typeof(TerrorEventReportDisplayCard),
            CaseCardType.SupervisoryApproval => typeof(SupervisoryApprovalDisplayCard),
            CaseCardType.Representative => typeof(RepresentativeDisplayCard),
            CaseCardType.Caseworker => typeof(CaseworkerDisplayCard),
            CaseCardType.Creditor => typeof(CreditorDisplayCard),
            CaseCardType.DamagedObject => typeof(DamagedObjectDisplayCard),
            CaseCardType.DamageLocation => typeof(DamageLocationDisplayCard),
            CaseCardType.InjuredPartyAssessmentHearing => typeof(InjuredPartyAssessmentHearingDisplayCard),
            CaseCardType.InjuredPartyAssessmentHearingApproval => typeof(InjuredPartyAssessmentHearingApprovalDisplayCard),
            CaseCardType.InjuredParty => typeof(InjuredPartyDisplayCard),
            CaseCardType.InspectionAppointment => typeof(InspectionAppointmentDisplayCard),
            CaseCardType.LeadInsurance => typeof(LeadInsuranceDisplayCard),
            CaseCardType.LocalAssessor => typeof(LocalAssessorDisplayCard),
            CaseCardType.SiteSurvey => typeof(SiteSurveyDisplayCard),
            CaseCardType.Attachments => typeof(AttachmentsDisplayCard),
            CaseCardType.Review => typeof(ReviewDisplayCard),
            CaseCardType.FeeLocalAssessor => typeof(FeeLocalAssessorDisplayCard),
            CaseCardType.FeeCaseFile => typeof(FeeCaseFileDisplayCard),
            CaseCardType.FeeReview => typeof(FeeReviewDisplayCard),
            CaseCardType.Complaint => typeof(ComplaintDisplayCard),
            CaseCardType.FeeLocalAssessorApproval => typeof(FeeLocalAssessorApprovalDisplayCard),
            CaseCardType.FeeCaseFileApproval => typeof(FeeCaseFileApprovalDisplayCard),
            CaseCardType.FeeReviewApproval => typeof(FeeReviewApprovalDisplayCard),
            CaseCardType.FeeSiteSurvey => typeof(FeeSiteSurveyDisplayCard),
            CaseCardType.FeeSiteSurveyApproval => typeof(FeeSiteSurveyApprovalDisplayCard),
            CaseCardType.AdditionalInformation => typeof(AdditionalInformationDisplayCard),
            CaseCardType.DispensationRequest => typeof(DispensationRequestDisplayCard),
            CaseCardType.DispensationApproval => typeof(DispensationApprovalDisplayCard),
            CaseCardType.InternalNotes => typeof(InternalNotesDisplayCard),
            _ => null,
        };
    }
}
