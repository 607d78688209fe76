/*
 * Queries case card descriptors over time, either for a whole case file or for one card in it, and
 * builds a header text for a descriptor.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public interface ICaseCardDescriptorRepository
{
    IQueryable<CaseCardDescriptor> TemporalAll(Guid caseFileId);
    IQueryable<CaseCardDescriptor> TemporalAllByCaseCard(Guid caseFileId, Guid caseCardId);
    string GetCaseCardHeader(CaseCardDescriptor descriptor);
}
