/*
 * Describes a case file conversation: subject, creation time, participant roles and messages.
 */
using Fenrerix.Models;
using Fenrerix.Domain.Core;

namespace Fenrerix.Shared;

public class ConversationModel
{
    public Guid CaseFileId { get; set; }
    public Guid? ConversationId { get; set; }
    public string? Subject { get; set; }
    public CaseFileRole? ParticipantCaseFileRoles { get; set; }
    public DateTimeOffset Created { get; set; }
    /// <summary>
    /// Starts as an empty list, so messages can be added without a null check.
    /// </summary>
    public IList<MessageModel> Messages { get; set; } = [];
}
