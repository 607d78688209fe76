/*
 * Base for user kinds: subclasses supply a user name; each user carries an id, a type and a shared
 * system-user id.
 */
using System;

namespace Fenrerix.Domain;

public abstract class AbstractUser
{
    public abstract string GetUserName();
    public Guid UserId { get; set; }
    public UserType UserType { get; set; }

    public static readonly Guid SystemUserId = Guid.Parse("ffffffff-0000-0000-0000-000000000001");
}
