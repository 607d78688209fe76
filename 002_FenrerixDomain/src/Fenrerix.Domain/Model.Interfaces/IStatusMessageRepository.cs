/*
 * Adds and removes status messages in batches and exposes all of them as a query. GetForCaseFile
 * returns the messages of one case file as an IEnumerable rather than a query.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public interface IStatusMessageRepository
{
    void AddRange(IEnumerable<StatusMessage> statusMessages);
    IEnumerable<StatusMessage> GetForCaseFile(Guid caseFileId);
    void RemoveRange(IEnumerable<StatusMessage> statusMessages);
    IQueryable<StatusMessage> StatusMessages { get; }
}
