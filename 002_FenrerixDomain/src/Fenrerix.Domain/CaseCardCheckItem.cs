/*
 * Checklist entry on a case card, keyed by file, card and item ids, with text, a state and an
 * optional sort priority.
 */
using System;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain
{
    public class CaseCardCheckItem
    {
        public Guid CaseFileId { get; set; }
        public Guid CaseCardId { get; set; }
        public Guid ItemId { get; set; }
        public string Text { get; set; }
        public CheckItemEnum State { get; set; }
        public CaseFile CaseFile { get; set; }
        public int? SortPriority { get; set; }
    }
}
