using Fenrerix.Domain.Core;
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Domain.CaseCards;

/// <summary>
/// A case card representing a loss event.
/// May be declared via a reference to a declared loss event,
/// or undeclared by specifying the type and date manually.
/// </summary>
[CaseCardType(CaseCardType.LossEvent)]
public class LossEventCaseCard : CaseCard
{
    /// <summary>
    /// Whether this is a declared or undeclared loss event.
    /// </summary>
    public bool IsDeclared { get; set; }

    /// <summary>
    /// A reference to the loss event declaration on the case file, if declared.
    /// </summary>
    public Guid? LossEventId
    {
        get; set;
    }
    /// <summary>
    /// Must be loaded along with the card when IsDeclared is true, because Title, LossEventType and
    /// LossEventDate dereference it without a null check.
    /// </summary>
    public LossEvent? LossEvent
    {
        get; set;
    }

    /// <summary>
    /// The title of the loss event, from either the register or the case card.
    /// </summary>
    public string? Title
    {
        // If declared with LossEvent not loaded, this throws NullReferenceException. If
        // undeclared, it returns the description, which may be null.
        get => IsDeclared
            ? LossEvent!.Title
            : UndeclaredLossEventDescription;
    }

    /// <summary>
    /// With a null Title, the header is just the label and a colon.
    /// </summary>
    public override string CaseCardHeader =>
        $"{"Hændelse"}: {Title}";

    /// <summary>
    /// The loss event type, from either the register or a custom field if undeclared.
    /// </summary>
    public LossEventType LossEventType
    {
        // An undeclared card needs UndeclaredLossEventType set, otherwise .Value throws
        // InvalidOperationException.
        get => IsDeclared
            ? LossEvent!.LossEventType
            : UndeclaredLossEventType!.Value;
    }

    /// <summary>
    /// The loss event date, from either the register or a custom field if undeclared.
    /// </summary>
    public DateTime LossEventDate
    {
        // An undeclared card needs UndeclaredLossEventDate set, otherwise .Value throws
        // InvalidOperationException.
        get => IsDeclared
            ? LossEvent!.EventDate
            : UndeclaredLossEventDate!.Value;
    }

    /// <summary>
    /// User-supplied custom field. Only used when loss event is not declared.
    /// </summary>
    public LossEventType? UndeclaredLossEventType
    {
        // Ignored by the getters while IsDeclared is true, even when set.
        get; set;
    }

    /// <summary>
    /// User-supplied custom field. Only used when loss event is not declared.
    /// </summary>
    public DateTime? UndeclaredLossEventDate
    {
        get; set;
    }

    /// <summary>
    /// User-supplied custom field. Only used when loss event is not declared.
    /// </summary>
    [StringLength(512)]
    public string? UndeclaredLossEventDescription
    {
        get; set;
    }

    /// <summary>
    /// Authorization check for reading loss event case cards.
    /// </summary>
    public override bool IsAuthorizedToRead(CaseFileRole caseFileRole) => CaseFileRole.All.HasFlag(caseFileRole);

    /// <summary>
    /// Only managers may modify loss event case cards.
    /// </summary>
    public override bool IsAuthorizedToModify(CaseFileRole caseFileRole) => caseFileRole == CaseFileRole.Caseworker;

    /// <summary>
    /// Deletion of loss event case cards is not allowed.
    /// </summary>
    public override bool IsAuthorizedToDelete(CaseFileRole caseFileRole) => false;

    /// <summary>
    /// Loss event cards take no attachments.
    /// </summary>
    public override bool AllowAttachments() => false;
}
