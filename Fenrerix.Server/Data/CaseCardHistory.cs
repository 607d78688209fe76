using System.Text.Json;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Server.CaseFiles;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Fenrerix.Server.Data;

/// <summary>
/// One version of a case card, as SQL Server's temporal tables kept it for the original: the card's stored values
/// (and its item rows) from <see cref="PeriodStart"/> until <see cref="PeriodEnd"/> (<see cref="DateTime.MaxValue"/> while
/// current), made by <see cref="UserTransactionId"/>. A deletion is a version of its own that holds the last values.
/// </summary>
[Index(nameof(CaseFileId), nameof(CaseCardId))]
public class CaseCardVersion
{
    public long CaseCardVersionId { get; set; }
    public Guid CaseFileId { get; set; }
    public Guid CaseCardId { get; set; }
    public CaseCardType CaseCardType { get; set; }
    /// <summary>The card's CLR type name, e.g. DamagedObjectCaseCard.</summary>
    public string CardTypeName { get; set; } = "";
    public DateTime PeriodStart { get; set; }
    public DateTime PeriodEnd { get; set; } = DateTime.MaxValue;
    public Guid? UserTransactionId { get; set; }
    public TimelineEntryType TimelineEntryType { get; set; }
    public bool IsDeleted { get; set; }
    public string? Header { get; set; }
    /// <summary>{"Values": {property: value}, "Collections": {navigation: [{property: value}]}}</summary>
    public string Json { get; set; } = "{}";

    public DateTime UtcPeriodStart => DateTime.SpecifyKind(PeriodStart, DateTimeKind.Utc);
    public DateTime UtcPeriodEnd => DateTime.SpecifyKind(PeriodEnd, DateTimeKind.Utc);
    public bool IsValidAt(DateTime utc) => !IsDeleted && UtcPeriodStart <= utc && utc < UtcPeriodEnd;
}

/// <summary>
/// One version of an attachment of a case card (its name, description and thumbnail), kept like
/// <see cref="CaseCardVersion"/>: from <see cref="PeriodStart"/> until <see cref="PeriodEnd"/>; a deletion is a version of
/// its own.
/// </summary>
[Index(nameof(CaseFileId), nameof(CaseCardId))]
public class AttachmentVersion
{
    public long AttachmentVersionId { get; set; }
    public Guid AttachmentId { get; set; }
    public Guid CaseFileId { get; set; }
    public Guid CaseCardId { get; set; }
    public string? FileName { get; set; }
    public string? Description { get; set; }
    public string? Extension { get; set; }
    public byte[]? Thumbnail { get; set; }
    public DateTime PeriodStart { get; set; }
    public DateTime PeriodEnd { get; set; } = DateTime.MaxValue;
    public Guid? UserTransactionId { get; set; }
    public bool IsDeleted { get; set; }
}

/// <summary>
/// Keeps a version row for every added, changed or deleted case card (and attachment) when the changes are saved, closing
/// the period of the previous version. Several saves of one request (the domain events' own) make one version.
/// </summary>
public partial class FenrerixDbContext
{
    public DbSet<CaseCardVersion> CaseCardVersions => Set<CaseCardVersion>();
    public DbSet<AttachmentVersion> AttachmentVersions => Set<AttachmentVersion>();

    private readonly Dictionary<Guid, CaseCardVersion> _versionsOfThisRequest = [];
    private Guid? _requestTransactionId;

    public override int SaveChanges(bool acceptAllChangesOnSuccess)
    {
        RecordCaseCardVersions();
        RecordAttachmentVersions();
        return base.SaveChanges(acceptAllChangesOnSuccess);
    }

    public override Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
    {
        RecordCaseCardVersions();
        RecordAttachmentVersions();
        return base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
    }

    private void RecordCaseCardVersions()
    {
        ChangeTracker.DetectChanges();
        _requestTransactionId ??= ChangeTracker.Entries<UserTransaction>()
            .FirstOrDefault(x => x.State == EntityState.Added)?.Entity.UserTransactionId;

        // A card changes with its item rows too: an item added, changed or removed is a change of its card.
        var changed = ChangeTracker.Entries<CaseCard>().Where(x => x.State is EntityState.Added or EntityState.Modified or EntityState.Deleted)
            .ToDictionary(x => x.Entity.CaseCardId);
        var itemOwners = ChangeTracker.Entries()
            .Where(x => x.Entity is not CaseCard && x.State is EntityState.Added or EntityState.Modified or EntityState.Deleted
                        && x.Metadata.FindProperty(nameof(CaseCard.CaseCardId)) != null
                        && x.Metadata.GetForeignKeys().Any(k => typeof(CaseCard).IsAssignableFrom(k.PrincipalEntityType.ClrType)))
            .Select(x => (Guid)x.Property(nameof(CaseCard.CaseCardId)).CurrentValue!).ToHashSet();
        foreach (var owner in ChangeTracker.Entries<CaseCard>().Where(x => x.State == EntityState.Unchanged && itemOwners.Contains(x.Entity.CaseCardId)))
            changed[owner.Entity.CaseCardId] = owner;
        if (changed.Count == 0)
            return;

        var now = DateTime.UtcNow;
        var ids = changed.Keys.ToList();
        var open = CaseCardVersions.Where(x => ids.Contains(x.CaseCardId) && x.PeriodEnd == DateTime.MaxValue).ToList()
            .GroupBy(x => x.CaseCardId).ToDictionary(x => x.Key, x => x.OrderBy(v => v.PeriodStart).Last());
        foreach (var (id, entry) in changed)
        {
            var card = entry.Entity;
            var deleted = entry.State == EntityState.Deleted;
            if (!_versionsOfThisRequest.TryGetValue(id, out var version))
            {
                if (open.TryGetValue(id, out var previous))
                    previous.PeriodEnd = now;
                version = new CaseCardVersion
                {
                    CaseFileId = card.CaseFileId, CaseCardId = id, CaseCardType = card.GetCaseCardType(), CardTypeName = card.GetType().Name,
                    PeriodStart = now,
                    TimelineEntryType = TimelineEntryType.Changed
                };
                CaseCardVersions.Add(version);
                _versionsOfThisRequest[id] = version;
            }
            version.UserTransactionId = _requestTransactionId ?? card.UserTransactionId;
            version.IsDeleted = deleted;
            if (deleted)
                version.TimelineEntryType = TimelineEntryType.Deleted;
            version.Header = HeaderOf(card) ?? version.Header;
            version.Json = CaseCardSnapshot.Write(this, entry);
        }
    }

    private void RecordAttachmentVersions()
    {
        var now = DateTime.UtcNow;
        foreach (var entry in ChangeTracker.Entries<Attachment>().Where(x => x.State is EntityState.Added or EntityState.Modified or EntityState.Deleted).ToList())
        {
            var attachment = entry.Entity;
            foreach (var previous in AttachmentVersions.Where(x => x.AttachmentId == attachment.AttachmentId && x.PeriodEnd == DateTime.MaxValue))
                previous.PeriodEnd = now;
            AttachmentVersions.Add(new AttachmentVersion
            {
                AttachmentId = attachment.AttachmentId, CaseFileId = attachment.CaseFileId, CaseCardId = attachment.CaseCardId,
                FileName = attachment.FileName, Description = attachment.Description, Extension = attachment.Extension,
                Thumbnail = attachment.Thumbnail, PeriodStart = now,
                UserTransactionId = _requestTransactionId ?? attachment.UserTransactionId, IsDeleted = entry.State == EntityState.Deleted
            });
        }
    }

    private static string? HeaderOf(CaseCard card)
    {
        try
        {
            return card.CaseCardHeader;
        }
        catch (Exception e) when (e is NullReferenceException or InvalidOperationException)
        {
            return null;
        }
    }
}

/// <summary>A case card's stored values (and its item rows) as JSON, and a detached card made again from them.</summary>
public static class CaseCardSnapshot
{
    private record Snapshot(Dictionary<string, JsonElement> Values, Dictionary<string, List<Dictionary<string, JsonElement>>> Collections);

    public static string Write(DbContext db, EntityEntry entry)
    {
        var collections = new Dictionary<string, List<Dictionary<string, object?>>>();
        foreach (var navigation in entry.Metadata.GetNavigations().Where(x => x.IsCollection && !typeof(CaseCard).IsAssignableFrom(x.TargetEntityType.ClrType)))
            if (entry.Collection(navigation.Name).CurrentValue is { } items)
                collections[navigation.Name] = items.Cast<object>().Where(x => db.Entry(x).State != EntityState.Deleted)
                    .Select(x => ValuesOf(db.Entry(x))).ToList();
        return JsonSerializer.Serialize(new { Values = ValuesOf(entry), Collections = collections });
    }

    private static Dictionary<string, object?> ValuesOf(EntityEntry entry)
        => entry.Metadata.GetProperties().Where(x => !x.IsShadowProperty())
            .ToDictionary(x => x.Name, x => entry.Property(x.Name).CurrentValue);

    /// <summary>The card as the version holds it, not tracked, with no references filled in.</summary>
    public static CaseCard Read(DbContext db, CaseCardVersion version)
    {
        var entityType = db.Model.GetEntityTypes().Single(x => x.ClrType.Name == version.CardTypeName && typeof(CaseCard).IsAssignableFrom(x.ClrType));
        var snapshot = JsonSerializer.Deserialize<Snapshot>(version.Json)!;
        var card = (CaseCard)Make(entityType, snapshot.Values);
        foreach (var (name, rows) in snapshot.Collections ?? [])
        {
            var navigation = entityType.FindNavigation(name);
            if (navigation?.PropertyInfo?.GetValue(card) is not System.Collections.IList list)
                continue;
            foreach (var row in rows)
                list.Add(Make(navigation.TargetEntityType, row));
        }
        return card;
    }

    private static object Make(IEntityType entityType, Dictionary<string, JsonElement> values)
    {
        var entity = Activator.CreateInstance(entityType.ClrType, nonPublic: true)!;
        foreach (var property in entityType.GetProperties())
        {
            if (!values.TryGetValue(property.Name, out var json))
                continue;
            var value = json.Deserialize(property.ClrType);
            if (property.PropertyInfo is { CanWrite: true } info)
                info.SetValue(entity, value);
            else
                property.FieldInfo?.SetValue(entity, value);
        }
        return entity;
    }
}

/// <summary>
/// The history of a case file's cards: its versions, and the case file with its cards as they were at a point in time.
/// </summary>
public class CaseCardHistory(FenrerixDbContext db)
{
    public Task<List<CaseCardVersion>> VersionsAsync(Guid caseFileId, Guid? caseCardId = null)
        => db.CaseCardVersions.AsNoTracking()
            .Where(x => x.CaseFileId == caseFileId && (caseCardId == null || x.CaseCardId == caseCardId))
            .ToListAsync();

    /// <summary>The names of the users behind the transactions.</summary>
    public async Task<Dictionary<Guid, string?>> UserNamesAsync(IEnumerable<Guid?> userTransactionIds)
    {
        var ids = userTransactionIds.OfType<Guid>().Distinct().ToList();
        return (await db.UserTransactions.AsNoTracking().Include(x => x.User).Where(x => ids.Contains(x.UserTransactionId)).ToListAsync())
            .ToDictionary(x => x.UserTransactionId, x => x.User?.GetUserName());
    }

    /// <summary>
    /// The case file (its own values as they are now) with the cards as they were at the time: those whose version was
    /// current then, each with its last change and what it refers to.
    /// </summary>
    public async Task<CaseFile?> CaseFileAsOfAsync(Guid caseFileId, DateTime utcPointInTime)
    {
        var utc = utcPointInTime.Kind == DateTimeKind.Local ? utcPointInTime.ToUniversalTime() : DateTime.SpecifyKind(utcPointInTime, DateTimeKind.Utc);
        var caseFile = await db.CaseFiles.AsNoTracking().SingleOrDefaultAsync(x => x.CaseFileId == caseFileId);
        if (caseFile == null)
            return null;
        var cards = (await VersionsAsync(caseFileId)).Where(x => x.IsValidAt(utc)).Select(x => CaseCardSnapshot.Read(db, x)).ToList();
        foreach (var card in cards)
            CaseCardTypes.Attach(caseFile, card);

        var transactionIds = cards.Select(x => x.UserTransactionId).Distinct().ToList();
        var transactions = await db.UserTransactions.AsNoTracking().Include(x => x.User)
            .Where(x => transactionIds.Contains(x.UserTransactionId)).ToDictionaryAsync(x => x.UserTransactionId);
        var byId = cards.ToDictionary(x => x.CaseCardId);
        foreach (var card in cards)
        {
            card.LastChangeTransaction = transactions.GetValueOrDefault(card.UserTransactionId)!;
            var entityType = db.Model.FindEntityType(card.GetType())!;
            foreach (var navigation in entityType.GetNavigations().Where(x => !x.IsCollection && x.IsOnDependent && x.PropertyInfo is { CanWrite: true }))
            {
                var target = navigation.TargetEntityType.ClrType;
                if (target == typeof(CaseFile) || target == typeof(UserTransaction) && navigation.Name == nameof(CaseCard.LastChangeTransaction))
                    continue;
                var key = navigation.ForeignKey.Properties.Select(x => x.PropertyInfo?.GetValue(card)).ToArray();
                if (key.Any(x => x == null))
                    continue;
                var value = typeof(CaseCard).IsAssignableFrom(target)
                    ? byId.GetValueOrDefault((Guid)key[0]!)
                    : await db.FindAsync(target, key);
                navigation.PropertyInfo!.SetValue(card, value);
            }
        }
        return caseFile;
    }
}
