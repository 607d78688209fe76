/*
 * Case card that groups miscellaneous attachments under a title. Its header puts a fixed label
 * before the title. Reading is limited to four roles and leaves out InjuredParty, editing to
 * caseworkers, and no role may delete it.
 */
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.CaseCards;

[CaseCardType(CaseCardType.Attachments)]
public class AttachmentsCaseCard : CaseCard
{
    /// <summary>
    /// A null Title concatenates as an empty string, so the header is just the label.
    /// </summary>
    public override string CaseCardHeader => "Diverse bilag: " + Title;


    [StringLength(50)]
    public string? Title { get; set; }

    public override bool IsAuthorizedToRead(CaseFileRole caseFileRole)
    {
        return caseFileRole switch
        {
            CaseFileRole.Administrator or
                CaseFileRole.SuperVisor or
                CaseFileRole.LocalAssessor or
                CaseFileRole.Caseworker => true,
            _ => false,
        };
    }

    public override bool IsAuthorizedToModify(CaseFileRole caseFileRole)
    {
        return caseFileRole switch
        {
            CaseFileRole.Caseworker => true,
            _ => false
        };
    }

    public override bool IsAuthorizedToDelete(CaseFileRole caseFileRole)
    {
        return false;
    }

    public override bool AllowAttachments()
    {
        return true;
    }
}
