// Stand-in for the BlazorHistory package, which NuGet does not serve here: only what Fenrerix.Client uses.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace BlazorHistory
{
    /// <summary>The browser's history, changed without Blazor navigation.</summary>
    public interface IBlazorHistoryService
    {
        /// <summary>Calls window.history.replaceState(data, title, url): the address bar changes, the page does not.</summary>
        ValueTask ReplaceState(object data, string title, string url);
    }

    public static class BlazorHistoryServiceCollectionExtensions
    {
        public static IServiceCollection AddBlazorHistory(this IServiceCollection services) =>
            services.AddScoped<IBlazorHistoryService, BlazorHistoryService>();
    }

    internal sealed class BlazorHistoryService(IJSRuntime js) : IBlazorHistoryService
    {
        public ValueTask ReplaceState(object data, string title, string url) =>
            js.InvokeVoidAsync("history.replaceState", data, title, url);
    }
}

namespace BlazorHistory.Settings
{
    /// <summary>
    /// Two client files import BlazorHistory.Settings but use nothing from it; a namespace exists for a
    /// referencing project only if it holds a type, hence this empty one. It sets nothing.
    /// </summary>
    public sealed class HistoryOptions
    {
    }
}
