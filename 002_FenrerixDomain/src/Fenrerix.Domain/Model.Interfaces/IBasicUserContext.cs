/*
 * Supplies only the id of the user that the context belongs to.
 */
using System;

namespace Fenrerix.Domain;

public interface IBasicUserContext
{
    Guid UserId { get; }
}
