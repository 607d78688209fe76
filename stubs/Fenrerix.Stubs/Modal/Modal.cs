// Stand-in for the Blazored.Modal package, which NuGet does not serve here: only what Fenrerix.Client uses.
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using System.Collections;

namespace Blazored.Modal.Services
{
    /// <summary>Opens modals; one scoped instance, both injected and cascaded by CascadingBlazoredModal.</summary>
    public interface IModalService
    {
        /// <summary>Shows component T over the page. The title is not drawn: every modal draws its own header.</summary>
        IModalReference Show<T>(string title, ModalParameters parameters) where T : IComponent;

        IModalReference Show<T>(string title, ModalParameters parameters, ModalOptions options) where T : IComponent;
    }

    /// <summary>How a modal was closed, and what it handed back.</summary>
    public sealed class ModalResult
    {
        private ModalResult(object? data, bool cancelled) => (Data, Cancelled) = (data, cancelled);

        public object? Data { get; }
        public bool Cancelled { get; }

        public static ModalResult Ok() => new(null, false);
        public static ModalResult Ok<T>(T data) => new(data, false);
        public static ModalResult Cancel() => new(null, true);
    }
}

namespace Blazored.Modal
{
    /// <summary>An open modal; Result completes when it closes.</summary>
    public interface IModalReference
    {
        Task<ModalResult> Result { get; }
    }

    /// <summary>Parameters for the shown component, set by name.</summary>
    public sealed class ModalParameters : IEnumerable<KeyValuePair<string, object?>>
    {
        private readonly Dictionary<string, object?> _values = new();

        public void Add(string parameterName, object? value) => _values[parameterName] = value;

        public IEnumerator<KeyValuePair<string, object?>> GetEnumerator() => _values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The client never sets an option, so there is none.</summary>
    public sealed class ModalOptions
    {
    }

    public static class BlazoredModalServiceCollectionExtensions
    {
        public static IServiceCollection AddBlazoredModal(this IServiceCollection services) =>
            services.AddScoped<IModalService, ModalService>();
    }

    internal sealed class ModalService : IModalService
    {
        public List<ModalReference> Open { get; } = new();
        public event Action? Changed;

        public IModalReference Show<T>(string title, ModalParameters parameters) where T : IComponent =>
            Show<T>(title, parameters, new ModalOptions());

        public IModalReference Show<T>(string title, ModalParameters parameters, ModalOptions options) where T : IComponent
        {
            var values = (parameters ?? new ModalParameters()).ToDictionary(p => p.Key, p => p.Value!);
            var modal = new ModalReference(typeof(T), values, this);
            Open.Add(modal);
            Changed?.Invoke();
            return modal;
        }

        public void Close(ModalReference modal, ModalResult result)
        {
            if (Open.Remove(modal))
                Changed?.Invoke();
            modal.Complete(result);
        }
    }

    internal sealed class ModalReference(Type componentType, Dictionary<string, object> parameters, ModalService service) : IModalReference
    {
        private readonly TaskCompletionSource<ModalResult> _result = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public Type ComponentType => componentType;
        public Dictionary<string, object> Parameters => parameters;
        public Task<ModalResult> Result => _result.Task;

        public void Close(ModalResult result) => service.Close(this, result);
        public void Complete(ModalResult result) => _result.TrySetResult(result);
    }
}
