/*
 * Gathers every case card of one case file and derives summary values from them, such as the loss
 * event type, the approval flags, the closed state and date, and the injured party and location.
 * Setting CaseFileNumber also parses it into CaseFileYear and CaseFileSequenceNumber, which
 * AccountingCaseFileNumber then combines into a number. CaseCards flattens the single cards and
 * the card lists into a new list on every read. The accounting methods total losses, deductibles
 * and reimbursements per damage type from the assessment, damaged-object and reimburse cards.
 * GetAccountingOverview also replays the accounting transactions through a visitor in timestamp
 * order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Fenrerix.Domain.Accounting;
using Fenrerix.Domain.CaseCards;
using Fenrerix.Domain.CaseCards.Reports;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public class CaseFile
{
    #region - Fields -

    /// <summary>
    /// Backing field for CaseFileNumber, so that assigning the number can also run the parse that
    /// fills the year and sequence properties.
    /// </summary>
    private string _caseFileNumber;

    #endregion - Fields -

    #region - Public properties -
    
    public Guid CaseFileId { get; set; }

    /// <summary>
    /// Both setters are private, so these values change only through ParseCaseFileNumber when
    /// CaseFileNumber is assigned.
    /// </summary>
    public int CaseFileYear { get; private set; }
    public int CaseFileSequenceNumber { get; private set; }

    [StringLength(13)]
    public string CaseFileNumber
    {
        get { return _caseFileNumber; }
        set
        {
            // The raw value is stored before parsing. If parsing throws, the field already holds
            // the new string while year and sequence keep their previous values.
            _caseFileNumber = value;
            ParseCaseFileNumber(value);
        }
    }

    /// <summary>
    /// Splits on '-' and needs exactly three parts. A null value throws NullReferenceException on
    /// Split, and an out-of-range number throws OverflowException from int.Parse, which is not
    /// caught. Example: 'N-21-00123' gives year 21 and sequence 123.
    /// </summary>
    private void ParseCaseFileNumber(string value)
    {
        // Accepted case file number format: 'N-yy-nnnnn' or 'S-yyy-nnnnn'.

        var caseFileNumberComponents = value.Split('-');
        // The 'N' branch checks only the prefix, not the length of the first part, and the year
        // comes from the middle part.
        if (caseFileNumberComponents.Length == 3 && caseFileNumberComponents[0].StartsWith("N"))
        {
            try
            {
                CaseFileYear = int.Parse(caseFileNumberComponents[1]);
                CaseFileSequenceNumber = int.Parse(caseFileNumberComponents[2]);
            }
            catch (FormatException e)
            {
                throw new FormatException("Case file number is not the correct format (N-dd-ddddd)", e);
            }
        }
        else if (caseFileNumberComponents.Length == 3 && caseFileNumberComponents[0].Length == 3 && caseFileNumberComponents[0].StartsWith("S"))
        {
            try
            {
                // For the 'S' form the year is the two characters after the 'S', and the middle
                // part is never parsed. Example: 'S21-004-00056' gives year 21 and sequence 56.
                CaseFileYear = int.Parse(caseFileNumberComponents[0].Substring(1, 2));
                CaseFileSequenceNumber = int.Parse(caseFileNumberComponents[2]);
            }
            catch (FormatException e)
            {
                throw new FormatException("Case file number is not the correct format (Sdd-ddd-ddddd)", e);
            }
        }
        else
            throw new FormatException("Case file number is not the correct format (N-dd-ddddd) or (Sdd-ddd-ddddd)");
    }
    
    public int AccountingCaseFileNumber { get { return GetAccountingCaseFileNumber(); } }
    
    /// <summary>
    /// 'N' numbers join a two-digit year and a five-digit sequence: 'N-21-00123' gives "2100123",
    /// which is 2100123. Other numbers with year 22 or later use only the sequence, so
    /// 'S22-004-00056' gives 56. Earlier ones concatenate every digit of the full number:
    /// 'S21-004-00056' gives 2100400056. If the digits exceed int.MaxValue, int.Parse throws
    /// OverflowException.
    /// </summary>
    private int GetAccountingCaseFileNumber()
    {
        if (!CaseFileNumber.StartsWith("N"))
        {
            if (CaseFileYear >= 22)
                return CaseFileSequenceNumber;
            return int.Parse(Regex.Replace(CaseFileNumber, "[^0-9]", ""));
        }
        return int.Parse($"{CaseFileYear:D2}{CaseFileSequenceNumber:D5}");
    }
    
    /// <summary>
    /// Computed on each read by GetCaseCards, so adding to or removing from the returned list does
    /// not change this case file.
    /// </summary>
    [NotMapped]
    public IList<CaseCard> CaseCards { get { return GetCaseCards(); } }

    public LossEventType LossEventType
    {
        // Falls back to Unknown when there is no loss event card.
        get { return LossEventCaseCard?.LossEventType ?? LossEventType.Unknown; }
    }
    public bool IsSupervisorApproved { get { return SupervisoryApprovalCaseCard?.IsApproved ?? false; } }
    /// <summary>
    /// True both when the loss event card is missing and when its IsDeclared value is anything
    /// other than true.
    /// </summary>
    public bool LossEventIsUndeclared { get { return LossEventCaseCard?.IsDeclared != true; } }
    public bool IsSupervisorApprovalRequired
    {
        // Only storm surge and flood events require supervisor approval.
        get { return LossEventType == LossEventType.StormSurge || LossEventType == LossEventType.Flood; }
    }
    public bool CaseClosed
    {
        get
        {
            // Case considered closed when a case completion case card has the 'closed' status.
            if (CaseCompletionCaseCard == null)
                return false;
            return CaseCompletionCaseCard.Status == CaseStatusEnum.Closed;
        }
    }
    
    [NotMapped]
    public DateTimeOffset? CaseClosedDate {
        get
        {
            // Case considered closed when a case completion case card has the 'closed' status.
            if (CaseCompletionCaseCard == null)
                return null;
            if (CaseCompletionCaseCard.Status != CaseStatusEnum.Closed)
                return null;
            // The closed date is the timestamp of the completion card's most recent change
            // transaction, not a separately stored closing time.
            return CaseCompletionCaseCard.LastChangeTransaction.Timestamp;
        }
    }
    
    public string InjuredPartyName { get { return InjuredPartyCaseCard?.Name; } }
    public string DamageLocation
        { get {
            if (DamageLocationCaseCard == null) return null;
            // Formats as "Address, PostalCode City".
            return $"{DamageLocationCaseCard.Address}, {DamageLocationCaseCard.PostalCode} {DamageLocationCaseCard.City}";
        }}
    /// <summary>
    /// Both values are null when there is no lead insurance card.
    /// </summary>
    public string InsurancePolicyNumber { get { return LeadInsuranceCaseCard?.InsurancePolicyNumber; } }
    public Guid? LeadInsuranceCompanyId { get { return LeadInsuranceCaseCard?.InsuranceCompanyId; } }

    #region - Case Cards -
    
    // The 'one-of-a-kind' case cards.
    public LossEventCaseCard LossEventCaseCard { get; set; }
    public LeadInsuranceCaseCard LeadInsuranceCaseCard { get; set; }
    public InjuredPartyCaseCard InjuredPartyCaseCard { get; set; }
    public Domain.CaseCards.DamageLocationCaseCard DamageLocationCaseCard { get; set; }
    public Domain.CaseCards.CaseworkerCaseCard CaseworkerCaseCard { get; set; }
    public Domain.CaseCards.Reports.StormSurgeEventReportCaseCard StormSurgeEventReportCaseCard { get; set; }
    public Domain.CaseCards.Reports.FloodEventReportCaseCard FloodEventReportCaseCard { get; set; }
    public Domain.CaseCards.Reports.DroughtEventReportCaseCard DroughtEventReportCaseCard { get; set; }
    public Domain.CaseCards.Reports.TerrorEventReportCaseCard TerrorEventReportCaseCard { get; set; }
    public SupervisoryApprovalCaseCard SupervisoryApprovalCaseCard { get; set; }
    public BbrCaseCard BbrCaseCard { get; set; }
    public InspectionAppointmentCaseCard InspectionAppointmentCaseCard { get; set; }
    public SiteSurveyCaseCard SiteSurveyCaseCard { get; set; }
    public Domain.CaseCards.CaseCompletionCaseCard CaseCompletionCaseCard { get; set; }
    public InternalNotesCaseCard InternalNotesCaseCard { get; set; }

    // Concrete fee case card
    public Domain.CaseCards.FeeCaseFileCaseCard FeeCaseFileCaseCard { get; set; }
    public Domain.CaseCards.FeeCaseFileApprovalCaseCard FeeCaseFileApprovalCaseCard { get; set; }
    public Domain.CaseCards.FeeSiteSurveyCaseCard FeeSiteSurveyCaseCard { get; set; }
    public Domain.CaseCards.FeeSiteSurveyApprovalCaseCard FeeSiteSurveyApprovalCaseCard { get; set; }
    

    // The 'multiple cards allowed' case cards.
    public List<DamagedObjectCaseCard> DamagedObjectCaseCards { get; set; } = new List<DamagedObjectCaseCard>();
    public IList<LocalAssessorCaseCard> LocalAssessorCaseCards { get; set; } = new List<LocalAssessorCaseCard>();
    public IList<CreditorCaseCard> CreditorCaseCards { get; set; } = new List<CreditorCaseCard>();
    public IList<Domain.CaseCards.DamageAssessmentCaseCard> DamageAssessmentCaseCards { get; set; } = new List<Domain.CaseCards.DamageAssessmentCaseCard>();
    public IList<Domain.CaseCards.ExpenseCaseCard> ExpenseCaseCards { get; set; } = new List<Domain.CaseCards.ExpenseCaseCard>();
    public IList<Domain.CaseCards.InjuredPartyAssessmentHearingCaseCard> InjuredPartyAssessmentHearingCaseCards { get; set; } = new List<Domain.CaseCards.InjuredPartyAssessmentHearingCaseCard>();
    public IList<Domain.CaseCards.InjuredPartyAssessmentHearingApprovalCaseCard> InjuredPartyAssessmentHearingApprovalCaseCards { get; set; } = new List<Domain.CaseCards.InjuredPartyAssessmentHearingApprovalCaseCard>();
    public IList<CaseWorkerAssessmentApprovalCaseCard> CaseWorkerAssessmentApprovalCaseCards { get; set; } = new List<CaseWorkerAssessmentApprovalCaseCard>();
    public IList<Domain.CaseCards.ReimburseCaseCard> ReimburseCaseCards { get; set; } = new List<Domain.CaseCards.ReimburseCaseCard>();
    public IList<Domain.CaseCards.AttachmentsCaseCard> AttachmentsCaseCards { get; set; } = new List<Domain.CaseCards.AttachmentsCaseCard>();
    public IList<ReviewCaseCard> ReviewCaseCards { get; set; } = new List<ReviewCaseCard>();

    public IList<Domain.CaseCards.FeeLocalAssessorCaseCard> FeeLocalAssessorCaseCards { get; set; } = new List<Domain.CaseCards.FeeLocalAssessorCaseCard>();
    public IList<Domain.CaseCards.FeeReviewCaseCard> FeeReviewCaseCards { get; set; } = new List<Domain.CaseCards.FeeReviewCaseCard>();
    public IList<Domain.CaseCards.ComplaintCaseCard> ComplaintCaseCards { get; set; } = new List<Domain.CaseCards.ComplaintCaseCard>();
    public IList<RepresentativeCaseCard> RepresentativeCaseCards { get; set; } = new List<RepresentativeCaseCard>();
    public IList<Domain.CaseCards.FeeLocalAssessorApprovalCaseCard> FeeLocalAssessorApprovalCaseCards { get; set; } = new List<Domain.CaseCards.FeeLocalAssessorApprovalCaseCard>();
    public IList<Domain.CaseCards.FeeReviewApprovalCaseCard> FeeReviewApprovalCaseCards { get; set; } = new List<Domain.CaseCards.FeeReviewApprovalCaseCard>();
    public IList<Domain.CaseCards.AdditionalInformationCaseCard> AdditionalInformationCaseCards { get; set; } = new List<Domain.CaseCards.AdditionalInformationCaseCard>();
    public IList<Domain.CaseCards.DispensationRequestCaseCard> DispensationRequestCaseCards { get; set; } = new List<Domain.CaseCards.DispensationRequestCaseCard>();
    public IList<Domain.CaseCards.DispensationApprovalCaseCard> DispensationApprovalCaseCards { get; set; } = new List<Domain.CaseCards.DispensationApprovalCaseCard>();

    #endregion - Case Cards -

    #endregion - Public properties -

    #region - Public methods -
    
    public IList<Notification> Notifications { get; set; } = new List<Notification>();
    public IList<Attachment> Attachments { get; set; } = new List<Attachment>();
    public IList<CaseCardCheckItem> CheckItems { get; set; } = new List<CaseCardCheckItem>();
    public IList<StatusMessage> StatusMessages { get; set; } = new List<StatusMessage>();
    public IList<Letter> Letters { get; set; } = new List<Letter>();
    #endregion - Public methods -
    
    #region - Private methods -
    /// <summary>
    /// The one-of-a-kind cards are chained through AddIfNotNull in a fixed order, and then the list
    /// cards are appended with LINQ Concat. Among the lists, CaseWorkerAssessmentApprovalCaseCards
    /// comes first, unlike its place in the declarations. Concat throws ArgumentNullException if
    /// any list property has been set to null.
    /// </summary>
    private IList<CaseCard> GetCaseCards()
    {
        return new List<CaseCard>()
            .AddIfNotNull(LossEventCaseCard)
            .AddIfNotNull(LeadInsuranceCaseCard)
            .AddIfNotNull(InjuredPartyCaseCard)
            .AddIfNotNull(DamageLocationCaseCard)
            .AddIfNotNull(CaseworkerCaseCard)
            .AddIfNotNull(StormSurgeEventReportCaseCard)
            .AddIfNotNull(FloodEventReportCaseCard)
            .AddIfNotNull(DroughtEventReportCaseCard)
            .AddIfNotNull(TerrorEventReportCaseCard)
            .AddIfNotNull(SupervisoryApprovalCaseCard)
            .AddIfNotNull(BbrCaseCard)
            .AddIfNotNull(InspectionAppointmentCaseCard)
            .AddIfNotNull(SiteSurveyCaseCard)
            .AddIfNotNull(CaseCompletionCaseCard)
            .AddIfNotNull(FeeCaseFileCaseCard)
            .AddIfNotNull(FeeCaseFileApprovalCaseCard)
            .AddIfNotNull(FeeSiteSurveyCaseCard)
            .AddIfNotNull(FeeSiteSurveyApprovalCaseCard)
            .AddIfNotNull(InternalNotesCaseCard)
            .Concat(CaseWorkerAssessmentApprovalCaseCards)
            .Concat(DamagedObjectCaseCards)
            .Concat(LocalAssessorCaseCards)
            .Concat(CreditorCaseCards)
            .Concat(DamageAssessmentCaseCards)
            .Concat(ExpenseCaseCards)
            .Concat(InjuredPartyAssessmentHearingCaseCards)
            .Concat(InjuredPartyAssessmentHearingApprovalCaseCards)
            .Concat(ReimburseCaseCards)
            .Concat(AttachmentsCaseCards)
            .Concat(ReviewCaseCards)
            .Concat(FeeLocalAssessorCaseCards)
            .Concat(FeeReviewCaseCards)
            .Concat(ComplaintCaseCards)
            .Concat(RepresentativeCaseCards)
            .Concat(FeeLocalAssessorApprovalCaseCards)
            .Concat(FeeReviewApprovalCaseCards)
            .Concat(AdditionalInformationCaseCards)
            .Concat(DispensationRequestCaseCards)
            .Concat(DispensationApprovalCaseCards)
            .ToList();
    }

    #region - Handling accounting -

    /// <summary>
    /// Replayed in timestamp order by GetAccountingOverview.
    /// </summary>
    public ICollection<AccountingTransaction> AccountingTransactions { get; set; } = new List<AccountingTransaction>();

    /// <summary>
    /// Needs both the loss event card and the lead insurance card. The user is authorized only if
    /// one of their roles for the lead insurance company is a LossEventTypeScopeRole whose
    /// LossEventType equals this case's type. Roles for other companies, or of other role types,
    /// are ignored.
    /// </summary>
    public bool CaseWorkerIsAuthorizedToCreateCaseFile(User user)
    {
        if (LossEventCaseCard == null)
            return false;
        if (LeadInsuranceCaseCard == null)
            return false;
        var authorizedUserCompanies = user.UserCompanyRoles
            .Where(x => x.CompanyId == LeadInsuranceCompanyId)
            .Select(x => x.Role).OfType<LossEventTypeScopeRole>()
            .Where(x => x.LossEventType == LossEventType);
        
        if (authorizedUserCompanies.Any())
            return true;
        return false;
    }

    /// <summary>
    /// Sums the expected damage assessment of the damaged objects with this damage type, and gives
    /// 0 when none match.
    /// </summary>
    public decimal GetExpectedLossForDamageType(DamageType damageType)
    {
        return DamagedObjectCaseCards
            .Where(x => x.DamageType == damageType)
            .Sum(x => x.ExpectedDamageAssessment);
    }

    /// <summary>
    /// Sums TotalLossAmount of the damage assessment cards for the damage type. It asks the type's
    /// deductible rule for a deductible against that loss, passing a zero LossReimbursement, and
    /// awards the difference. Example: an assessed 10000 with a deductible of 2000 returns
    /// LossReimbursement(10000, 8000).
    /// </summary>
    public LossReimbursement GetAwardedLossReimbursement(LossEventTypeDamageType lossEventTypeDamageType)
    {
        decimal assessedLoss = DamageAssessmentCaseCards
            .Where(x => x.DamageType == lossEventTypeDamageType.DamageType)
            .ToList()
            .Sum(x => x.TotalLossAmount);
        decimal deductible = lossEventTypeDamageType.DeductibleRule.CalculateDeductible(assessedLoss, new LossReimbursement(0, 0), true);
        decimal awardedReimbursement = assessedLoss - deductible;
        return new LossReimbursement(assessedLoss, awardedReimbursement);
    }

    /// <summary>
    /// Each damage type appears once, however many damaged objects share it.
    /// </summary>
    public IEnumerable<DamageType> GetDamagedObjectDamageTypes()
    {
        return DamagedObjectCaseCards
            .Select(x => x.DamageType)
            .Distinct();
    }

    /// <summary>
    /// All returns true when no assessment card has this damage type, so a type with no assessments
    /// counts as fully approved.
    /// </summary>
    public bool AllDamageAssessmentsAreApproved(DamageType damageType)
    {
        var caseCards = DamageAssessmentCaseCards
            .Where(x => x.DamageType == damageType)
            .All(x => x.IsApproved());
        return caseCards;
    }
    
    /// <summary>
    /// Totals LossAmount and ReimburseAmount over the reimburse cards of this damage type, and
    /// returns (0, 0) when there are none.
    /// </summary>
    public LossReimbursement GetAccumulatedLossReimbursement(DamageType cardDamageType)
    {
        var reimburseSummary = ReimburseCaseCards
            .Where(x => x.DamageType == cardDamageType)
            .ToList();
        var assessedLoss = reimburseSummary.Sum(x => x.LossAmount);
        var awardedLoss = reimburseSummary.Sum(x => x.ReimburseAmount);
        return new LossReimbursement(assessedLoss, awardedLoss);
    }
    
    /// <summary>
    /// Only completed assessments contribute category losses. Damaged objects whose assessment is
    /// missing or incomplete are listed apart, and the transactions are applied last through the
    /// visitor.
    /// </summary>
    public AccountingOverview GetAccountingOverview()
    {
        AccountingOverview accountingOverview = new AccountingOverview();
        
        foreach (var cc in DamageAssessmentCaseCards.Where(x => x.IsCompleted))  // loop over completed assessment
        {
            // Groups the assessment's items by category, and each category's ItemLoss total
            // becomes its AssessedLoss.
            var items = cc.Items.GroupBy(x => x.Category).Select(x => new { Category = x.Key, AssessedLoss = x.Sum(y => y.ItemLoss)}).ToDictionary(x => x.Category, x => new AccountingOverview.CategoryLoss() { AssessedLoss = x.AssessedLoss });
            accountingOverview.DamageAssessmentAccountingDict.Add(cc, items);
            // Every reimburse card is scanned for each completed assessment, and expense items are
            // kept only when their expense card links to the current assessment.
            foreach (var ccReimburse in ReimburseCaseCards)
            {
                // Single throws unless exactly one expense card has the item's ExpenseCaseCardId.
                foreach (var expenseItem in ccReimburse.ExpenseItems)
                {
                    // expenseItems can come from another DamageAssessmentCaseCard so
                    if (ExpenseCaseCards.Single(x => x.CaseCardId == expenseItem.ExpenseCaseCardId).DamageAssessmentCaseCardId != cc.CaseCardId)
                        continue;
                    // A category found only in expenses gets a new CategoryLoss, so reimbursed
                    // categories appear even without assessed items.
                    if (!items.TryGetValue(expenseItem.Category, out var categoryLoss))
                    {
                        categoryLoss = new AccountingOverview.CategoryLoss();
                        items.Add(expenseItem.Category, categoryLoss );
                    }

                    categoryLoss.AccumulatedLoss += expenseItem.ExpenseAmount;
                }
            }
        }

        foreach (var damagedObject in DamagedObjectCaseCards)
        {
            // Only the first assessment that references the damaged object is checked. If that one
            // is incomplete, the object is listed even when a later assessment for it is
            // completed.
            if (!(DamageAssessmentCaseCards.FirstOrDefault(x => x.DamagedObjectCaseCardId == damagedObject.CaseCardId)?.IsCompleted ?? false))
                accountingOverview.DamagedObjectWithoutAssessmentList.Add(damagedObject);
        }

        // The visitor receives the same overview object, so the transactions it visits act on the
        // overview returned below.
        var visitor = new OverviewAccountingTransactionVisitor(accountingOverview);
        
        // Transactions are visited in ascending order of their last-change timestamp.
        foreach (var tx in AccountingTransactions.OrderBy(x => x.LastChangeTransaction.Timestamp))
        {
            tx.Accept( visitor);
        }
        return accountingOverview;
    }

    #endregion - Handling accounting -

    #endregion - Private methods -
}
