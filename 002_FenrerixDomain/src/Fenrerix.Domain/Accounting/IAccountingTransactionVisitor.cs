/*
 * Declares a visitor over an accounting transaction: two methods take the whole transaction, and
 * three Visit overloads take one entry type each, chosen by the argument's compile-time type.
 */
namespace Fenrerix.Domain.Accounting
{
    public interface IAccountingTransactionVisitor
    {
        void BeginVisit(AccountingTransaction accountingTransaction);
        void EndVisit(AccountingTransaction accountingTransaction);

        void Visit(AssessmentAccountingTransactionEntry entry);
        void Visit(PaymentAccountingTransactionEntry entry);
        void Visit(AbstractActivityAccountingTransactionEntry entry);
    }
}
