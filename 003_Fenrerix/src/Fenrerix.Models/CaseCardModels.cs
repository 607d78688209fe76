/*
 * Pairs instruction text with a case card type through the generic instruction interface, typed by
 * CaseCardType.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Fenrerix.Domain.Core;

namespace Fenrerix.Models;

public class CaseCardInstructionModel : IInstructionModel<CaseCardType>
{
    public string? Text { get; set; }
    public CaseCardType Enum { get; set; }
}
