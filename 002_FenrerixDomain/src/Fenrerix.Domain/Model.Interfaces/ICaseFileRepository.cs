using System;
using System.Linq;
using System.Threading.Tasks;
using Fenrerix.Domain.CaseCards;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public interface ICaseFileRepository
{
    void Add(CaseFile caseFile);
    void Remove(CaseFile caseFile);

    // Oversigtsbilledet af samtlige sagsakter der kan ses af brugeren
    IQueryable<CaseFile> GetCaseFiles();

    /// <summary>
    /// Numbers are drawn per environment identifier. The task must complete before the number is
    /// used.
    /// </summary>
    Task<string> GetNextCaseFileNumber(string environmentIdentifier);

    /// Uses the system timezone, not UTC. Don´t use this overload directly, because you´d have to create the
    /// DateTime with DateTimeKind.Unspecified, which is really ambiguous. Use the async method instead, which
    /// gets the DateTime from the database and doesn´t specify Utc or Unspecified kind for the DateTime, or create
    /// a DateTime with DataTimeKind.Utc.
    IQueryable<CaseFile> GetHistoricCaseFilesByPointInTime(DateTime utcPointInTime);

    /// <summary>
    /// Single-case-file counterpart of GetHistoricCaseFilesByPointInTime, returned as a task.
    /// </summary>
    Task<CaseFile> GetSingleHistoricCaseFileByPointInTime(Guid caseFileId, DateTime utcPointInTime);

    IQueryable<CaseFile> AsNoTracking { get; }

    /// <summary>
    /// These load methods fill related data into a case file that is already loaded.
    /// </summary>
    Task LoadJournalTransactionsAsync(CaseFile caseFile);
    Task LoadLossEventCaseCardAsync(CaseFile transactionCaseFile);
    Task LoadUserTransactionsAsync(CaseFile caseFile);
}
