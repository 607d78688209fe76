/*
 * Creates a user transaction for a given user and finds an existing one by its period start or by
 * its id.
 */
using System;

namespace Fenrerix.Domain;

public interface IUserTransactionRepository
{
    UserTransaction Add(AbstractUser getCurrentUser);
    UserTransaction GetByPeriodStart(DateTime periodStart);
    UserTransaction GetByUserTransactionId(Guid userTransactionId);
}
