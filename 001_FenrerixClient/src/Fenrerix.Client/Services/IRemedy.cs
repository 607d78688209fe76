using Fenrerix.Client.Pages.CaseFilePages;

namespace Fenrerix.Client.Services;

/// <summary>
/// A way to resolve a status message, run from the case file page it is shown on.
/// </summary>
public interface IRemedy
{
    string ActionMessage { get; }

    /// <summary>
    /// Runs against the page showing the message, using remedyService for page or card commands.
    /// </summary>
    Task Execute(CaseFilePageBase page, IRemedyService remedyService);
}
