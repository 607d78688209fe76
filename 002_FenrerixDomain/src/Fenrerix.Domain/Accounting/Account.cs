/*
 * Lists the accounting account kinds, each with a FenrerixDisplayName attribute giving its text.
 */
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.Accounting
{
    /// <summary>
    /// Members start at 1, so the default value 0 matches no member.
    /// </summary>
    public enum AccountingAccountType
    {
        [FenrerixDisplayName("Finans")]
        Finans = 1,

        [FenrerixDisplayName("Kreditor")]
        Kreditor = 2,
    }
}
