/*
 * Describes a status message for a case file as a method name, JSON-serialized parameters and a
 * rank, with fluent setters for card type, roles and deadline. StatusMessageHashKey is a SHA-256
 * of the method name, whether a deadline is set, and the Guid parameters. Together with
 * CaseFileId, that key defines equality, so messages that differ only in other parameters, rank or
 * roles count as the same.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using LinqKit;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

/// <summary>
/// Represents a distinct status message associated with a <see cref="CaseFile"/>.
/// </summary>
public class StatusMessage : IEquatable<StatusMessage>
{
    public Guid CaseFileId { get; set; }
    public string StatusMessageHashKey { get; private set; }

    public CaseCardType CaseCardType { get; set; }
    public CaseFileRole ReadCaseFileRole { get; set; }
    public CaseFileRole? ResponsibleCaseFileRole { get; set; }

    public bool NotificationsSent { get; set; }

    [StringLength(200)] public string MethodName { get; set; }

    [StringLength(512)] public string ParametersJson { get; set; }

    public CaseFile CaseFile { get; set; }

    public DateTimeOffset? Deadline { get; set; }

    public int Rank { get; set; }

    public StatusMessage(Guid caseFileId, string methodName, IList<object> parameters, int rank)
    {
        CaseFileId = caseFileId;
        MethodName = methodName;
        ParametersJson = JsonSerializer.Serialize(parameters);
        Rank = rank;

        // Only parameters boxed as Guid feed the key, so parameters [caseId, 5] hash just caseId.
        StatusMessageHashKey =
            ComputeSha256(parameters.OfType<Guid>());
    }

    protected StatusMessage()
    {
    }

    public StatusMessage For(CaseCardType caseCardType)
    {
        CaseCardType = caseCardType;
        return this;
    }

    /// <summary>
    /// Defines that the status message is relevant for users in a case file with this role.
    /// </summary>
    public StatusMessage ReadRole(CaseFileRole caseFileRole)
    {
        ReadCaseFileRole = caseFileRole;
        return this;
    }

    public StatusMessage ResponsibleRole(CaseFileRole caseFileRole)
    {
        ResponsibleCaseFileRole = caseFileRole;
        return this;
    }

    /// <summary>
    /// Must be called after the constructor, since it recomputes the key from MethodName and
    /// ParametersJson; only whether a deadline is set enters the key, not its value.
    /// </summary>
    public StatusMessage Before(DateTimeOffset deadline)
    {
        Deadline = deadline;
        StatusMessageHashKey = ComputeSha256();
        return this;
    }

    private string ComputeSha256()
    {
        // Guids were serialized as JSON strings, so TryParse recovers them; strings that are not
        // Guids are dropped.
        IEnumerable<Guid> guids = JsonSerializer.Deserialize<IList<string>>(ParametersJson)
            .Select(param => Guid.TryParse(param, out Guid guid) ? guid : (Guid?)null)
            .Where(guid => guid.HasValue)
            .Select(guid => guid.Value);

        return ComputeSha256(guids);
    }

    private string ComputeSha256(IEnumerable<Guid> guidParameters)
    {
        var sha256Hash = string.Empty;

        var sb = new StringBuilder();
        // Deadline.HasValue appends True or False, so method X with one Guid g and no deadline
        // hashes "XFalse" followed by g.
        sb.Append(MethodName).Append(Deadline.HasValue);

        guidParameters.ForEach(guid => { sb.Append(guid); });

        using (SHA256 sha256 = SHA256.Create())
        {
            // The 32-byte digest becomes a 44-character Base64 string.
            sha256Hash = Convert.ToBase64String(
                sha256.ComputeHash(
                    Encoding.UTF8.GetBytes(
                        sb.ToString())));
        }

        return sha256Hash;
    }

    public bool Equals(StatusMessage other)
    {
        return CaseFileId.Equals(other.CaseFileId) && StatusMessageHashKey.Equals(other.StatusMessageHashKey);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(CaseFileId, StatusMessageHashKey);
    }
}
