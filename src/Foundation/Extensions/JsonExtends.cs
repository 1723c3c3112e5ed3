/*
 * Tells whether a string parses as a JSON document; blank text or a JsonException gives false, and
 * the parsed document is disposed at once.
 */
using System.Text.Json;

namespace ZalveLix.Foundation.Extensions
{
    public static class JsonExtends
    {
        public static bool IsValidJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return false;
            try
            {
                using var doc = JsonDocument.Parse(json);
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }
    }
}
