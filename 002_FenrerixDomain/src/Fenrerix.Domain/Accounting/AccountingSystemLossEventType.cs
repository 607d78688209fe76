/*
 * Maps one accounting system, named by AccountingSystemName, and one loss event type to the ledger
 * account numbers used to post loss reimbursement provisions, reimbursement payouts, the
 * intermediary reimbursement account and activity payouts. DelRegnskab is the only optional
 * number.
 */
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.Accounting;

public class AccountingSystemLossEventType
{
    /// FK til AccountingSystemName i anvendt periode
    [StringLength(30)]
    public string AccountingSystemName { get; set; }

    /// FK til LossEventType
    public LossEventType LossEventType { get; set; }

    public int LossReimbursementProvisionDebitAccountNo { get; set; }
    public int LossReimbursementProvisionCreditAccountNo { get; set; }
    public int ReimbursementPaidOutDebitAccountNo { get; set; }
    public int IntermediaryReimbursementAccountNo { get; set; }
    public int? DelRegnskab { get; set; }
    public int ActivityPaidOutDebitAccountNo { get; set; }
}
