/*
 * Links an entity to the user transaction that last changed it, both by id and by reference.
 */
using System;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Domain;

public interface ILastChanged
{
    Guid UserTransactionId { get; set; }
    UserTransaction LastChangeTransaction { get; set; }
}
