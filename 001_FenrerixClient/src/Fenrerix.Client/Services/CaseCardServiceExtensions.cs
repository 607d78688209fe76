using Fenrerix.Models.CaseCards;
using Microsoft.Extensions.DependencyInjection;
using Fenrerix.Domain.Core;

namespace Fenrerix.Client.Services
{
    public static class CaseCardServiceExtensions
    {
        /// <summary>
        /// Registers a scoped CaseCardCrudApiClient for card type T as its
        /// ICaseCardCrudApi&lt;T&gt;, fixing uri as its route segment; the HttpClient and
        /// ICaseFileService come from the container.
        /// </summary>
        public static void AddCaseCardCrudApi<T>(this IServiceCollection services, string uri) 
            where T : CaseCardModel, new()
        {
            services.AddScoped(provider => new CaseCardCrudApiClient<T>(provider.GetRequiredService<HttpClient>(), provider.GetRequiredService<ICaseFileService>(), uri) as ICaseCardCrudApi<T>);
        }
    }
}
