/*
 * Status message set up once through its constructor. Method name, JSON parameters, card type and
 * the two roles are read-only afterwards, while Deadline and Rank can still be changed.
 */
using Fenrerix.Domain.Core;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Fenrerix.Models;

public class StatusMessageModel
{
    public StatusMessageModel(string methodName, IList<JsonElement> parameters, CaseCardType? caseCardType, CaseFileRole? readCaseFileRole, CaseFileRole? responsibleCaseFileRole, DateTimeOffset? deadline, int rank)
    {
        MethodName = methodName;
        // Stores the caller's list reference, so later changes to that list show up here.
        Parameters = parameters;
        CaseCardType = caseCardType;
        ReadCaseFileRole = readCaseFileRole;
        ResponsibleCaseFileRole = responsibleCaseFileRole;
        Deadline = deadline;
        Rank = rank;
    }
    public string MethodName { get;  }
    public IList<JsonElement> Parameters { get; }
    public CaseCardType? CaseCardType { get; }
    public CaseFileRole? ReadCaseFileRole { get; }
    public CaseFileRole? ResponsibleCaseFileRole { get; }
    public DateTimeOffset? Deadline { get; set; }
    public int Rank { get; set; }
}
