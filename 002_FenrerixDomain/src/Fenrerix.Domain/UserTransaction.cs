/*
 * Records which user acted and when, under its own transaction id.
 */
using System;

namespace Fenrerix.Domain;

public class UserTransaction
{
    public Guid UserTransactionId { get; set; }

    public Guid UserId { get; set; }

    public AbstractUser User { get; set; }

    public DateTimeOffset Timestamp { get; set; }
}
