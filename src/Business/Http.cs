/*
 * Sends every request through one shared HttpClient with a 30-second timeout. Each outcome becomes
 * JSON text shaped like the service's answers: the body on success, a status/msg/success object
 * built from the HTTP code on a non-success status, and the Failed text when sending throws.
 * Callers can therefore parse the answer as an ApiResult in every case.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;
using Serilog;

namespace ZalveLix.Business;

/// <summary>
/// HTTP calls to the service. Relative paths resolve against VSettings.Get().BaseUrl. A failed
/// request answers a failure result text instead of throwing.
/// </summary>
public static class Http
{
    const string Failed = "{\"status\":-1,\"msg\":\"网络连接失败\",\"success\":false}";
    static readonly HttpClient client = new() { Timeout = TimeSpan.FromSeconds(30) };

    public static Uri Resolve(string uri)
    {
        var baseUrl = VSettings.Get().BaseUrl;
        // The trailing slash makes a relative path extend the base. For example, a base ending in
        // /app plus api/phone/list gives /app/api/phone/list rather than /api/phone/list.
        return new Uri(new Uri(baseUrl.EndsWith('/') ? baseUrl : baseUrl + "/"), uri);
    }

    public static Task<string> PostAsync(string uri, string body, string auth) =>
        SendAsync(new HttpRequestMessage(HttpMethod.Post, Resolve(uri)) { Content = new StringContent(body ?? "{}", Encoding.UTF8, "application/json") }, auth);

    public static Task<string> GetAsync(string uri, string auth) => SendAsync(new HttpRequestMessage(HttpMethod.Get, Resolve(uri)), auth);

    public static async Task<T> GetAsync<T>(string uri, string auth)
    {
        try
        {
            return JsonSerializer.Deserialize<T>(await GetAsync(uri, auth), ApiResult.Options);
        }
        catch (JsonException ex)
        {
            Log.Error(ex, "Http.GetAsync {Uri}", uri);
            // Malformed JSON gives default(T), which is null for reference types. Transport
            // failures do not reach this catch, because SendAsync answers them with failure text.
            return default;
        }
    }

    /// <summary>Downloads a file (absolute or relative address); null on failure.</summary>
    public static async Task<byte[]> GetBytesAsync(string url)
    {
        try
        {
            // An absolute address passes through Resolve unchanged, because combining a base with
            // an absolute URI yields the absolute one.
            return await client.GetByteArrayAsync(Resolve(url));
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Http.GetBytesAsync {Url}", url);
            return null;
        }
    }

    static async Task<string> SendAsync(HttpRequestMessage request, string auth)
    {
        // The request is disposed here, so each call needs its own new message.
        using (request)
        {
            try
            {
                if (!string.IsNullOrEmpty(auth)) request.Headers.TryAddWithoutValidation("Authorization", auth);
                using var response = await client.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                    return JsonSerializer.Serialize(new { status = (int)response.StatusCode, msg = $"请求失败({(int)response.StatusCode})", success = false });
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Http {Method} {Uri}", request.Method, request.RequestUri);
                return Failed;
            }
        }
    }
}
