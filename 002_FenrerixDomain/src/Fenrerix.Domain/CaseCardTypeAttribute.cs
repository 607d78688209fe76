/*
 * Class-only attribute that tags a case card class with its CaseCardType, which is read back by
 * reflection.
 */
using System;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

[AttributeUsage(AttributeTargets.Class)]
public class CaseCardTypeAttribute : Attribute
{
    public CaseCardType CaseCardType { get; }

    public CaseCardTypeAttribute(CaseCardType caseCardType)
    {
        CaseCardType = caseCardType;
    }
}
