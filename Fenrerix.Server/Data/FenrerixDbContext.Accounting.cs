/*
 * Maps the accounting entities onto the model: accounting systems with their loss event types and
 * activities, batches tied to a system, transaction entries, and creditor handles with the
 * creditor entries keyed per batch. MapAccounting works only on the ModelBuilder it is given and
 * is called from OnModelCreating.
 */
using Fenrerix.Domain;
using Fenrerix.Domain.Accounting;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Data;

public partial class FenrerixDbContext
{
    private static void MapAccounting(ModelBuilder b)
    {
        b.Entity<AccountingSystem>(x =>
        {
            x.HasKey(s => s.AccountingSystemName);
            // WithOne() names no navigation back. The child rows know their system only through
            // the AccountingSystemName foreign key, which is also part of their composite keys.
            x.HasMany(s => s.AccountingSystemLossEventTypes).WithOne().HasForeignKey(t => t.AccountingSystemName);
            x.HasMany(s => s.AccountingActivities).WithOne().HasForeignKey(a => a.AccountingSystemName);
        });
        b.Entity<AccountingSystemLossEventType>().HasKey(x => new { x.AccountingSystemName, x.LossEventType });
        b.Entity<AccountingActivity>().HasKey(x => new { x.AccountingSystemName, x.ActivityType });

        b.Entity<AccountingBatch>(x =>
        {
            x.HasKey(a => a.BatchId);
            // WithMany() with no collection, so an AccountingSystem does not list its batches.
            x.HasOne(a => a.AccountingSystem).WithMany().HasForeignKey(a => a.AccountingSystemName);
        });
        b.Entity<AccountingTransactionEntry>().HasKey(x => new { x.AccountingTransactionId, x.EntryNumber });
        // Listing each entry type makes EF Core include it in the model even when no DbSet or
        // navigation reaches it.
        b.Entity<AbstractReimburseAccountingTransactionEntry>();
        b.Entity<AbstractActivityAccountingTransactionEntry>();
        b.Entity<AssessmentAccountingTransactionEntry>();
        b.Entity<PaymentAccountingTransactionEntry>();
        b.Entity<FeeCaseFileApprovalAccountingTransactionEntry>();
        b.Entity<FeeLocalAssessorApprovalAccountingTransactionEntry>();
        b.Entity<FeeReviewApprovalAccountingTransactionEntry>();
        b.Entity<FeeSiteSurveyApprovalAccountingTransactionEntry>();

        b.Entity<CreditorHandle>().HasKey(x => x.CreditorNumber);
        // An int key is treated as database-generated by convention. ValueGeneratedNever makes EF
        // Core keep the number the application assigns, as GetNextCreditorNumber does.
        b.Entity<CreditorHandle>().Property(x => x.CreditorNumber).ValueGeneratedNever();
        b.Entity<CprCreditorHandle>();
        b.Entity<CvrCreditorHandle>();
        b.Entity<BlockCreditorTransactionEntry>(x =>
        {
            x.HasKey(e => new { e.BatchId, e.EntryNumber });
            x.HasOne(e => e.Creditor).WithMany().HasForeignKey(e => e.CreditorNumber);
        });
    }
}
