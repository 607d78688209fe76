/*
 * Holds one checklist item of a case card: case file, card and item ids, its text, check state and
 * an optional sort priority.
 */
using Fenrerix.Domain.Core;
using System.Text.Json.Serialization;

namespace Fenrerix.Models;

public class CaseCardCheckItemModel
{
    public Guid CaseFileId { get; set; }
    public Guid CaseCardId { get; set; }
    public Guid ItemId { get; set; }
    public string? Text { get; set; }
    public CheckItemEnum State { get; set; }
    public int? SortPriority { get; set; }
}
