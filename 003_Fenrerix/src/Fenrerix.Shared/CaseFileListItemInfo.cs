using Fenrerix.Domain.Core;

namespace Fenrerix.Shared;

/// <summary>A case file as a line in the case-file list.</summary>
public class CaseFileListItemInfo
{
    public string? CaseFileNumber { get; set; }
    public bool CaseClosed { get; set; }

    /// <summary>The damage location; empty when the case file has none.</summary>
    public string? ListItemTitle { get; set; }
    public DateTimeOffset? ClaimsFiledDate { get; set; }
    public LossEventItemInfo? LossEvent { get; set; }
    public InjuredPartyItemInfo? InjuredParty { get; set; }

    public class LossEventItemInfo
    {
        public Guid? LossEventId { get; set; }
        public LossEventType LossEventType { get; set; }
        public DateTime LossEventDate { get; set; }
        public string? LossEventTitle { get; set; }
    }

    public class InjuredPartyItemInfo
    {
        public string? Name { get; set; }

        /// <summary>All ten digits; the client masks the last four.</summary>
        public string? Cpr { get; set; }
        public string? Cvr { get; set; }
        public string? PhoneNumber { get; set; }
        public string? Email { get; set; }
    }
}
