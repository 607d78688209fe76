/*
 * Declares how remedy commands run against a case-file page, either on the page itself or on a
 * card chosen by case-card id.
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Pages.CaseFilePages;
using System;
using System.Threading.Tasks;

namespace Fenrerix.Client.Services;

public interface IRemedyService
{
    Task ExecutePageRemedy<TPage>(IComponent page, Func<TPage, Task> pageCommand) where TPage : CaseFilePageBase;
    Task ExecuteCardRemedy<TPage, TCard>(IComponent page, Guid caseCardId, Func<TCard, Task> cardCommand) where TPage : CaseFilePageBase;
}
