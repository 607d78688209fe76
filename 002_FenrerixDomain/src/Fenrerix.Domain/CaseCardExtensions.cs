/*
 * Reflection helpers that map a case card class to its CaseCardType attribute and list every
 * concrete CaseCard subclass in CaseCard's assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public static class CaseCardExtensions
{
    public static CaseCardType GetCaseCardTypeFromType(Type caseCardType)
    {
        // Throws NullReferenceException when the type has no CaseCardType attribute, because
        // GetCustomAttribute then returns null.
        return caseCardType
            .GetCustomAttribute<CaseCardTypeAttribute>()
            .CaseCardType;
    }

    public static IEnumerable<Type> GetCaseCardTypes()
    {
        return typeof(CaseCard)
            .Assembly
            .GetTypes()
            .Where(x => x is { IsClass: true, IsAbstract: false } && typeof(CaseCard).IsAssignableFrom(x));
    }
}
