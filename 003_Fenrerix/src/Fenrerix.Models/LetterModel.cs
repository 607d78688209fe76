/*
 * Letter record tying a letter id and a PDF id to a case file, with title, creation time and
 * template type.
 */
using System;
using Fenrerix.Domain.Core;

namespace Fenrerix.Models;

public class LetterModel
{
    public Guid CaseFileId { get; set; }
    public Guid LetterId { get; set; }
    public Guid PdfId { get; set; }
    public string? Title { get; set; }
    public DateTimeOffset CreationDateTime { get; set; }
    public TemplateType TemplateType { get; set; }
}
