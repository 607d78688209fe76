/*
 * Stores the template text for one template type.
 */
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public class LetterTemplate
{
    public TemplateType TemplateType { get; set; }
    public string Template { get; set; } = null!;
}
