/*
 * Records who made a change and when: transaction id, user id and name, and a timestamp.
 */
using System;

namespace Fenrerix.Models;

public class UserTransactionInfo
{
    public Guid UserTransactionId { get; set; }
    public Guid UserId { get; set; }
    public DateTimeOffset Timestamp { get; set; }
    public string? UserName { get; set; }
}
