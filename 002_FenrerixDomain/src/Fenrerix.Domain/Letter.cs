/*
 * Records a generated letter in a case file by its PDF id, title, creation time and template type.
 */
using System.Linq.Expressions;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public class Letter
{
    public Guid CaseFileId { get; set; }
    public CaseFile CaseFile { get; set; } = null!;
    public Guid LetterId { get; set; }

    public Guid PdfId { get; set; }
    public string Title { get; set; } = null!;
    public DateTimeOffset CreationDateTime { get; set; }
    public TemplateType TemplateType { get; set; }

    /// <summary>
    /// The predicate never looks at the letter: a role with Caseworker, SuperVisor or InjuredParty
    /// reads every letter, and any other role reads none.
    /// </summary>
    public static Expression<Func<Letter, bool>> UserIsAuthorizedToRead(CaseFileRole caseFileRole)
    {
        return c => caseFileRole.HasFlag(CaseFileRole.Caseworker) || caseFileRole.HasFlag(CaseFileRole.SuperVisor) || caseFileRole.HasFlag(CaseFileRole.InjuredParty);
    }
}
