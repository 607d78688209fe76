/*
 * The EF Core context for the server. It exposes a DbSet for each entity set the repositories
 * query, sets two model-wide conventions, and builds the model by calling the mapping methods from
 * its partial files. Conventions are applied before OnModelCreating, so the DateTimeOffset
 * conversion and the nullability rule reach every property mapped there. Each DbSet property calls
 * Set<T>() on access instead of being a settable property.
 */
using Fenrerix.Domain;
using Fenrerix.Domain.Accounting;
using Fenrerix.Domain.Core;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;

namespace Fenrerix.Server.Data;

public partial class FenrerixDbContext(DbContextOptions<FenrerixDbContext> options) : DbContext(options)
{
    public DbSet<CaseFile> CaseFiles => Set<CaseFile>();
    public DbSet<CaseCardCheckItem> CaseCardCheckItems => Set<CaseCardCheckItem>();
    public DbSet<Attachment> Attachments => Set<Attachment>();
    public DbSet<TemporaryAttachment> TemporaryAttachments => Set<TemporaryAttachment>();
    public DbSet<StatusMessage> StatusMessages => Set<StatusMessage>();
    public DbSet<Notification> Notifications => Set<Notification>();
    public DbSet<Conversation> Conversations => Set<Conversation>();
    public DbSet<Message> Messages => Set<Message>();
    public DbSet<Letter> Letters => Set<Letter>();
    public DbSet<LetterTemplate> LetterTemplates => Set<LetterTemplate>();

    public DbSet<User> Users => Set<User>();
    public DbSet<UserTransaction> UserTransactions => Set<UserTransaction>();
    public DbSet<UserCompanyRole> UserCompanyRoles => Set<UserCompanyRole>();
    public DbSet<UserRole> UserRoles => Set<UserRole>();
    public DbSet<Role> Roles => Set<Role>();
    public DbSet<CompanyScopedRole> CompanyScopedRoles => Set<CompanyScopedRole>();
    public DbSet<Company> Companies => Set<Company>();
    public DbSet<Tenant> Tenants => Set<Tenant>();
    public DbSet<InsuranceCompany> InsuranceCompanies => Set<InsuranceCompany>();
    public DbSet<Invitation> Invitations => Set<Invitation>();

    public DbSet<LossEvent> LossEvents => Set<LossEvent>();
    public DbSet<LossEventTypeDamageType> LossEventTypeDamageTypes => Set<LossEventTypeDamageType>();
    public DbSet<FeeRate> FeeRates => Set<FeeRate>();
    public DbSet<ExpenseCategory> ExpenseCategories => Set<ExpenseCategory>();
    public DbSet<ChecklistItem> ChecklistItems => Set<ChecklistItem>();
    /// <summary>
    /// Instruction&lt;T&gt; is mapped for two closed generic types; each is its own entity with its
    /// own table, keyed by Enum in MapMasterData.
    /// </summary>
    public DbSet<Instruction<CaseCardType>> CaseCardInstructions => Set<Instruction<CaseCardType>>();
    public DbSet<Instruction<CreateStepEnum>> CreateStepInstructions => Set<Instruction<CreateStepEnum>>();
    public DbSet<OperationAnnouncement> OperationAnnouncements => Set<OperationAnnouncement>();

    public DbSet<CreditorHandle> CreditorHandles => Set<CreditorHandle>();
    public DbSet<AccountingSystem> AccountingSystems => Set<AccountingSystem>();
    public DbSet<AccountingActivity> AccountingActivities => Set<AccountingActivity>();
    public DbSet<AccountingBatch> AccountingBatches => Set<AccountingBatch>();
    public DbSet<AccountingTransaction> AccountingTransactions => Set<AccountingTransaction>();

    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        // Stores every DateTimeOffset as a number built from its UTC instant, so comparisons and
        // ordering in queries work on SQLite. Values read back come in UTC, not in their original
        // offset.
        configurationBuilder.Properties<DateTimeOffset>().HaveConversion<DateTimeOffsetToUtcBinaryConverter>();
        // Most domain classes were written before nullable reference types: a string is optional unless [Required] says otherwise.
        configurationBuilder.Conventions.Remove<NonNullableReferencePropertyConvention>();
    }

    protected override void OnModelCreating(ModelBuilder b)
    {
        // Each mapping method configures its own group of entities on the shared builder;
        // configuration repeated for one entity is merged by EF Core.
        MapCaseFiles(b);
        MapUsers(b);
        MapMasterData(b);
        MapAccounting(b);
    }

    /// <summary>
    /// Composite keys let a damage type appear once per loss event type and an expense category
    /// name once per damage type. Instructions and letter templates are keyed by their enum value,
    /// so there is at most one per value.
    /// </summary>
    private static void MapMasterData(ModelBuilder b)
    {
        b.Entity<LossEventTypeDamageType>().HasKey(x => new { x.LossEventType, x.DamageType });
        b.Entity<ExpenseCategory>().HasKey(x => new { x.DamageType, x.ExpenseCategoryName });
        b.Entity<ChecklistItem>().HasKey(x => x.ItemId);
        b.Entity<Instruction<CaseCardType>>().HasKey(x => x.Enum);
        b.Entity<Instruction<CreateStepEnum>>().HasKey(x => x.Enum);
        b.Entity<LetterTemplate>().HasKey(x => x.TemplateType);
    }
}
