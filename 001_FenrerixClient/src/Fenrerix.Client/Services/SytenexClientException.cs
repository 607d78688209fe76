using System.Net;

namespace Fenrerix.Client.Services;

/// <summary>
/// A call to the server that did not succeed, with the server's message.
/// </summary>
public class SytenexClientException(string message, HttpStatusCode? statusCode = null)
    : HttpRequestException(message, null, statusCode);

public static class HttpResponseMessageExtensions
{
    /// <summary>
    /// Throws a <see cref="SytenexClientException"/> with the server's message when the response is not a success.
    /// </summary>
    public static HttpResponseMessage SytenexEnsureSuccessStatusCode(this HttpResponseMessage response)
    {
        if (response.IsSuccessStatusCode)
            return response;

        // The body is read as text so the server's own message reaches the user. A blank body
        // falls back to a fixed text with the numeric status, e.g. "(500)".
        var message = response.Content.ReadAsStringAsync().Result;
        throw new SytenexClientException(
            string.IsNullOrWhiteSpace(message) ? $"Kaldet til serveren fejlede ({(int)response.StatusCode})." : message,
            response.StatusCode);
    }
}
