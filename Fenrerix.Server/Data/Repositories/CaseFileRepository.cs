using Fenrerix.Domain;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Data;

public class CaseFileRepository(FenrerixDbContext db) : ICaseFileRepository
{
    public void Add(CaseFile caseFile) => db.CaseFiles.Add(caseFile);

    public void Remove(CaseFile caseFile) => db.CaseFiles.Remove(caseFile);

    /// <summary>
    /// The case files with all their case cards and the cards' own rows (items, last change and its user).
    /// </summary>
    public IQueryable<CaseFile> GetCaseFiles()
    {
        IQueryable<CaseFile> query = db.CaseFiles.AsSplitQuery();
        foreach (var navigation in db.Model.FindEntityType(typeof(CaseFile))!.GetNavigations())
        {
            query = query.Include(navigation.Name);
            foreach (var child in navigation.TargetEntityType.GetNavigations().Where(x => x.TargetEntityType.ClrType != typeof(CaseFile)))
            {
                query = query.Include($"{navigation.Name}.{child.Name}");
                // The user behind a transaction (last change, created, approved): "Sidst redigeret" shows the name. Only for
                // the collections of cards, each read by a query of its own: one more join per single card would pass
                // SQLite's limit of 64 tables in a join (the service loads those users after the read).
                if (child.TargetEntityType.ClrType == typeof(UserTransaction) && navigation.IsCollection)
                    query = query.Include($"{navigation.Name}.{child.Name}.{nameof(UserTransaction.User)}");
            }
        }
        return query;
    }

    public async Task<string> GetNextCaseFileNumber(string environmentIdentifier)
    {
        var year = DateTimeOffset.Now.Year % 100;
        var last = await db.CaseFiles.Where(x => x.CaseFileYear == year).MaxAsync(x => (int?)x.CaseFileSequenceNumber) ?? 0;
        return $"{environmentIdentifier}-{year:D2}-{last + 1:D5}";
    }

    public IQueryable<CaseFile> GetHistoricCaseFilesByPointInTime(DateTime utcPointInTime)
        => throw new NotSupportedException("Sagernes historik føres ikke endnu.");

    public Task<CaseFile> GetSingleHistoricCaseFileByPointInTime(Guid caseFileId, DateTime utcPointInTime)
        => throw new NotSupportedException("Sagernes historik føres ikke endnu.");

    public IQueryable<CaseFile> AsNoTracking => GetCaseFiles().AsNoTracking();

    public Task LoadJournalTransactionsAsync(CaseFile caseFile)
        => db.Entry(caseFile).Collection(x => x.AccountingTransactions).LoadAsync();

    public Task LoadLossEventCaseCardAsync(CaseFile transactionCaseFile)
        => db.Entry(transactionCaseFile).Reference(x => x.LossEventCaseCard).LoadAsync();

    public async Task LoadUserTransactionsAsync(CaseFile caseFile)
    {
        foreach (var card in caseFile.CaseCards)
            await db.Entry(card).Reference(x => x.LastChangeTransaction).LoadAsync();
    }
}
