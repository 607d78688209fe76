// Stand-in for the Blazored.SessionStorage package, which NuGet does not serve here: only what Fenrerix.Client uses.
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace Blazored.SessionStorage;

/// <summary>Values kept as JSON in the browser's window.sessionStorage.</summary>
public interface ISessionStorageService
{
    /// <summary>The stored value, or default when the key is missing.</summary>
    ValueTask<T?> GetItemAsync<T>(string key);

    ValueTask SetItemAsync<T>(string key, T data);
}

public static class SessionStorageServiceCollectionExtensions
{
    public static IServiceCollection AddBlazoredSessionStorage(this IServiceCollection services) =>
        services.AddScoped<ISessionStorageService, SessionStorageService>();
}

internal sealed class SessionStorageService(IJSRuntime js) : ISessionStorageService
{
    public async ValueTask<T?> GetItemAsync<T>(string key)
    {
        var json = await js.InvokeAsync<string?>("sessionStorage.getItem", key);
        return string.IsNullOrEmpty(json) ? default : JsonSerializer.Deserialize<T>(json);
    }

    /// <summary>
    /// An empty key is not rejected here, unlike Blazored, which throws.
    /// </summary>
    public ValueTask SetItemAsync<T>(string key, T data) =>
        js.InvokeVoidAsync("sessionStorage.setItem", key, JsonSerializer.Serialize(data));
}
