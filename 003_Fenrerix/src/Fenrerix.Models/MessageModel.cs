/*
 * Chat message within a case file conversation, recording author, role and creation time. Only
 * Text is validated, and it must be non-blank.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Models;

public class MessageModel
{
    public Guid CaseFileId { get; set; }
    public Guid ConversationId { get; set; }

    public Guid MessageId { get; set; }

    public Guid UserId { get; set; }
    public string? UserName { get; set; }
    public CaseFileRole CreatedByRole { get; set; }
    public DateTimeOffset Created { get; set; }

    [Required(ErrorMessage = "Beskeden kan ikke være tom.")]
    public string? Text { get; set; }
}
