/*
 * Maps case files and their parts. Every case card type gets its own table with a key and a link
 * to the user transaction that last changed it. Specific card types then get their item
 * collections and the creditor card its created and approved transactions. Check items, status
 * messages, attachments and conversations get their keys.
 */
using Fenrerix.Domain;
using Fenrerix.Domain.CaseCards;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Data;

public partial class FenrerixDbContext
{
    private static void MapCaseFiles(ModelBuilder b)
    {
        // One table per card type: CaseFile's typed card navigations and each card's CaseFile pair up by convention.
        foreach (var type in CaseCardExtensions.GetCaseCardTypes())
        {
            // The types come from a runtime list, so the non-generic Entity(Type) is used and
            // properties are named by string.
            var card = b.Entity(type);
            card.HasKey(nameof(CaseCard.CaseCardId));
            // WithMany() with no collection, so a UserTransaction does not list the cards it
            // changed.
            card.HasOne(typeof(UserTransaction), nameof(CaseCard.LastChangeTransaction)).WithMany().HasForeignKey(nameof(CaseCard.UserTransactionId));
        }

        b.Entity<CreditorCaseCard>(x =>
        {
            x.HasOne(c => c.CreatedTransaction).WithMany().HasForeignKey(c => c.CreatedTransactionId);
            x.HasOne(c => c.ApprovedTransaction).WithMany().HasForeignKey(c => c.ApprovedTransactionId);
        });
        b.Entity<DamageAssessmentCaseCard>().HasMany(x => x.Items).WithOne().HasForeignKey(x => x.CaseCardId);
        b.Entity<ExpenseCaseCard>().HasMany(x => x.Items).WithOne().HasForeignKey(x => x.CaseCardId);
        b.Entity<ReimburseCaseCard>().HasMany(x => x.ExpenseItems).WithOne().HasForeignKey(x => x.CaseCardId);
        b.Entity<ReimburseExpenseItem>().HasKey(x => x.ReimburseItemId);

        b.Entity<CaseCardCheckItem>().HasKey(x => new { x.CaseFileId, x.CaseCardId, x.ItemId });
        // A status message is unique by its hash key within a case file; the same key twice in one
        // case file is one row.
        b.Entity<StatusMessage>().HasKey(x => new { x.CaseFileId, x.StatusMessageHashKey });
        b.Entity<Attachment>().HasKey(x => x.AttachmentId);
        b.Entity<TemporaryAttachment>().HasKey(x => x.AttachmentId);
        b.Entity<Conversation>().HasKey(x => new { x.CaseFileId, x.ConversationId });
        // The composite foreign key matches Conversation's key, so a message belongs to one
        // conversation within one case file.
        b.Entity<Message>().HasOne(x => x.Conversation).WithMany(x => x.Messages).HasForeignKey(x => new { x.CaseFileId, x.ConversationId });
    }
}
