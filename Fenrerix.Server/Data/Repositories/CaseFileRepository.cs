using Fenrerix.Domain;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Data;

public class CaseFileRepository(FenrerixDbContext db) : ICaseFileRepository
{
    public void Add(CaseFile caseFile) => db.CaseFiles.Add(caseFile);

    public void Remove(CaseFile caseFile) => db.CaseFiles.Remove(caseFile);

    /// <summary>
    /// The case files with all their case cards and the cards' own rows (items, loss event, users); the last changes of
    /// the cards and of the accounting transactions are loaded for one case file at a time (<see cref="LoadUserTransactionsAsync"/>).
    /// </summary>
    public IQueryable<CaseFile> GetCaseFiles()
    {
        IQueryable<CaseFile> query = db.CaseFiles.AsSplitQuery();
        foreach (var navigation in db.Model.FindEntityType(typeof(CaseFile))!.GetNavigations())
        {
            query = query.Include(navigation.Name);
            foreach (var child in navigation.TargetEntityType.GetNavigations()
                         .Where(x => x.TargetEntityType.ClrType != typeof(CaseFile) && x.TargetEntityType.ClrType != typeof(UserTransaction)))
                query = query.Include($"{navigation.Name}.{child.Name}");
        }
        return query;
    }

    public async Task<string> GetNextCaseFileNumber(string environmentIdentifier)
    {
        var year = DateTimeOffset.Now.Year % 100;
        var last = await db.CaseFiles.Where(x => x.CaseFileYear == year).MaxAsync(x => (int?)x.CaseFileSequenceNumber) ?? 0;
        return $"{environmentIdentifier}-{year:D2}-{last + 1:D5}";
    }

    /// <summary>The case files that had cards at the time, with their cards as they were then.</summary>
    public IQueryable<CaseFile> GetHistoricCaseFilesByPointInTime(DateTime utcPointInTime)
    {
        var history = new CaseCardHistory(db);
        return db.CaseCardVersions.Select(x => x.CaseFileId).Distinct().ToList()
            .Select(id => history.CaseFileAsOfAsync(id, utcPointInTime).GetAwaiter().GetResult())
            .Where(x => x != null && x.CaseCards.Any()).AsQueryable()!;
    }

    /// <summary>The case file with its cards as they were at the time (see <see cref="CaseCardHistory"/>).</summary>
    public Task<CaseFile> GetSingleHistoricCaseFileByPointInTime(Guid caseFileId, DateTime utcPointInTime)
        => new CaseCardHistory(db).CaseFileAsOfAsync(caseFileId, utcPointInTime)!;

    public IQueryable<CaseFile> AsNoTracking => GetCaseFiles().AsNoTracking();

    public Task LoadJournalTransactionsAsync(CaseFile caseFile)
        => db.Entry(caseFile).Collection(x => x.AccountingTransactions).LoadAsync();

    public Task LoadLossEventCaseCardAsync(CaseFile transactionCaseFile)
        => db.Entry(transactionCaseFile).Reference(x => x.LossEventCaseCard).LoadAsync();

    public async Task LoadUserTransactionsAsync(CaseFile caseFile)
    {
        var ids = caseFile.CaseCards.Select(x => (Guid?)x.UserTransactionId)
            .Concat(caseFile.CreditorCaseCards.SelectMany(x => new[] { x.CreatedTransactionId, x.ApprovedTransactionId }))
            .Concat(caseFile.AccountingTransactions.Select(x => (Guid?)x.UserTransactionId))
            .OfType<Guid>().Distinct().ToList();
        await db.UserTransactions.Include(x => x.User).Where(x => ids.Contains(x.UserTransactionId)).LoadAsync();
    }
}
