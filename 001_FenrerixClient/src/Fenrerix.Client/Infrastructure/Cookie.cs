using Microsoft.JSInterop;

namespace Fenrerix.Client.Infrastructure;

public class Cookie : ICookie
{
    private readonly IJSRuntime JSRuntime;

    public Cookie(IJSRuntime jsRuntime)
    {
        JSRuntime = jsRuntime;
    }

    public async Task<string> GetValue(string key, string def = "")
    {
        var cookie = await GetCookie();

        // Check for empty string, null or undefined
        if (string.IsNullOrEmpty(cookie))
        {
            return def;
        }

        // Grab cookies into array
        var cookiearray = cookie.Split(";");

        // Iterate through, trimming off ' 's
        foreach (var cookievalue in cookiearray)
        {
            // Splitting at the first '=' only keeps any later '=' in the value, so "a=b=c" gives
            // key "a" and value "b=c". Entries without '=' are skipped, and the first matching key
            // wins.
            var split = cookievalue.Trim().Split('=', 2);

            // Break if key exists
            if (split.Length > 1 && split[0] == key)
            {
                // The value comes back exactly as stored in document.cookie, without decoding.
                return split[1];
            }
        }

        return def;
    }

    private async Task<string> GetCookie()
    {
        return await JSRuntime.InvokeAsync<string>("eval", "document.cookie");
    }
}
