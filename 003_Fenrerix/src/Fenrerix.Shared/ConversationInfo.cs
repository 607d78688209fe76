using Fenrerix.Domain.Core;

namespace Fenrerix.Shared;

/// <summary>A conversation in the list of a case file's conversations (the head of a ConversationModel).</summary>
public class ConversationInfo
{
    public Guid ConversationId { get; set; }
    public string? Subject { get; set; }
    public DateTimeOffset Created { get; set; }
    public CaseFileRole ParticipantCaseFileRoles { get; set; }
}

public class CreateConversationModel
{
    public Guid CaseFileId { get; set; }

    [Required(ErrorMessage = "Der skal vælges mindst én modtager.")]
    public CaseFileRole? ParticipantCaseFileRoles { get; set; }

    [Required(ErrorMessage = "Emnet skal angives.")]
    public string? Subject { get; set; }

    [Required(ErrorMessage = "Beskeden kan ikke være tom.")]
    public string? Message { get; set; }
}
