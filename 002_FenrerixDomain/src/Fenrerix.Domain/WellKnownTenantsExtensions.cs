/*
 * Finds particular companies by fixed CVR number; Single throws unless exactly one company has
 * that number.
 */
using System;
using System.Linq;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public static class WellKnownTenantsExtensions
{
    public static Company Selderix(this IQueryable<Company> tenants)
        => tenants.Single(x => x.CvrNumber == "30741633");

    public static Company Finanstilsynet(this IQueryable<Company> tenants)
        => tenants.Single(x => x.CvrNumber == "10598184");
}
