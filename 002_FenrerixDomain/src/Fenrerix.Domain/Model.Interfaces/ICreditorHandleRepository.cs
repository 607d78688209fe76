/*
 * Creates creditor handles keyed by CPR or CVR under a given creditor number and supplies the next
 * free creditor number. Besides the full query, it also lists the handles added so far.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Fenrerix.Domain;

public interface ICreditorHandleRepository
{
    IQueryable<CreditorHandle> CreditorHandles { get; }
    CprCreditorHandle AddCprCreditorHandle(int creditorNumber, string cpr);
    CvrCreditorHandle AddCvrCreditorHandle(int creditorNumber, string cvr);
    Task<int> GetNextCreditorNumber();
    IEnumerable<CreditorHandle> AddedCreditorHandles { get; }
}
