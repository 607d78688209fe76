/*
 * Builds a request URI by appending each query parameter in turn through
 * QueryHelpers.AddQueryString.
 */
using Microsoft.AspNetCore.WebUtilities;

namespace Fenrerix.Client.Shared
{
    public static class QueryHelper
    {
        public static string BuildRequestUri(string baseUri, IDictionary<string, object> queryParams)
        {
            string requestUri = baseUri;
            foreach (var queryParam in queryParams)
            {
                // Null values are skipped, so they add no key at all.
                if (queryParam.Value == null) continue;
                // A non-string collection repeats its key once per element, for example ids [1,2]
                // gives ids=1&ids=2. Strings are left out of this branch because they are
                // enumerable too.
                if (queryParam.Value is not string && queryParam.Value is System.Collections.IEnumerable list)
                    foreach (var element in list)
                        requestUri = QueryHelpers.AddQueryString(requestUri, queryParam.Key, element.ToString());
                else
                {
                    requestUri = QueryHelpers.AddQueryString(requestUri, queryParam.Key, queryParam.Value.ToString());
                }
            }

            return requestUri;
        }
    }
}
