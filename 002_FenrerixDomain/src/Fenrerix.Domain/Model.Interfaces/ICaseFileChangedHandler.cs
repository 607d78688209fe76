/*
 * Receives the case cards a case file changes from, together with the case file it changes to.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fenrerix.Domain;

public interface ICaseFileChangedHandler
{
    Task ModifyingCaseFileAsync(IList<CaseCard> changeFrom, CaseFile changeTo);
}
