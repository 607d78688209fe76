/*
 * Creates creditor handles of the CPR or CVR kind and hands out the next creditor number. It
 * counts both saved handles and those staged in the same context but not yet saved.
 */
using Fenrerix.Domain;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Data;

/// <summary>The creditors' handles (numbers) in the accounting system; numbers count up from 100001.</summary>
public class CreditorHandleRepository(FenrerixDbContext db) : ICreditorHandleRepository
{
    public const int FirstCreditorNumber = 100001;

    public IQueryable<CreditorHandle> CreditorHandles => db.CreditorHandles;

    public CprCreditorHandle AddCprCreditorHandle(int creditorNumber, string cpr)
        => Add(new CprCreditorHandle { CreditorNumber = creditorNumber, Cpr = cpr });

    public CvrCreditorHandle AddCvrCreditorHandle(int creditorNumber, string cvr)
        => Add(new CvrCreditorHandle { CreditorNumber = creditorNumber, Cvr = cvr });

    public async Task<int> GetNextCreditorNumber()
    {
        // With an empty table the stored maximum falls back to FirstCreditorNumber - 1 = 100000,
        // so the first number handed out is 100001.
        var stored = await db.CreditorHandles.MaxAsync(x => (int?)x.CreditorNumber) ?? FirstCreditorNumber - 1;
        // Staged handles are not in the database maximum. Counting them lets several handles be
        // numbered before one save: stored 100005 and staged 100006 give 100007.
        var added = AddedCreditorHandles.Select(x => (int?)x.CreditorNumber).Max() ?? 0;
        return Math.Max(stored, added) + 1;
    }

    public IEnumerable<CreditorHandle> AddedCreditorHandles
        => db.ChangeTracker.Entries<CreditorHandle>().Where(x => x.State == EntityState.Added).Select(x => x.Entity);

    private T Add<T>(T handle) where T : CreditorHandle
    {
        handle.LastTransactionDate = DateTimeOffset.Now;
        db.CreditorHandles.Add(handle);
        return handle;
    }
}
