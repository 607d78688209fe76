/*
 * Shared attachment data: file name, description, extension and thumbnail bytes, the owning case
 * card id and the user transaction that last changed it. Attributes cap the string lengths.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Domain;

public class AttachmentBase : ILastChanged
{
    public Guid CaseCardId { get; set; }
    public Guid AttachmentId { get; set; }
    [StringLength(250)]
    public string FileName { get; set; }
    [StringLength(4000)]
    public string Description { get; set; }
    [StringLength(128)]
    public string Extension { get; set; }
    public byte[] Thumbnail { get; set; }
    public Guid UserTransactionId { get; set; }
    public UserTransaction LastChangeTransaction { get; set; }
}
