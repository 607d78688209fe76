/*
 * Attachment bound to a case file through both its id and its navigation.
 */
using System;

namespace Fenrerix.Domain;

public class Attachment : AttachmentBase
{
    public Guid CaseFileId { get; set; }
    public CaseFile CaseFile { get; set; }
}
