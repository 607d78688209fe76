/*
 * Pairs a display message with a command typed to one page class. Execute hands the command to the
 * remedy service, which runs it only when the given page has that type.
 */
using Fenrerix.Client.Pages.CaseFilePages;
using System;
using System.Threading.Tasks;

namespace Fenrerix.Client.Services;

public class PageCommandRemedy<TPage> : IRemedy where TPage : CaseFilePageBase
{
    private readonly Func<TPage, Task> _pageCommand;

    public string ActionMessage { get; }

    public PageCommandRemedy(string message, Func<TPage, Task> pageCommand)
    {
        ActionMessage = message;
        _pageCommand = pageCommand;
    }

    /// <summary>
    /// The page arrives as the base type; the type check is left to the remedy service.
    /// </summary>
    public Task Execute(CaseFilePageBase page, IRemedyService remedyService)
    {
        return remedyService.ExecutePageRemedy(page, _pageCommand);
    }
}
