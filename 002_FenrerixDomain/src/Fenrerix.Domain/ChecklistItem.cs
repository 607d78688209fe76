/*
 * Stores one checklist entry's text for a case card type, with an optional sort priority validated
 * to 1–1000.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public class ChecklistItem {
    public Guid ItemId { get; set; }
    public CaseCardType CaseCardType { get; set; }
    public string Text { get; set; }
    [Range(1, 1000)]     public    int? SortPriority { get; set; }
}
