/*
 * String, JSON and collection helpers used across the program. All JSON goes through one shared
 * options object, so writing and reading treat names, numbers and non-ASCII text the same way.
 * Json<T> turns blank or malformed input into default instead of throwing.
 */
using System.Collections.ObjectModel;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace ZalveLix.Foundation.Extensions
{
    /// <summary>
    /// 字符串、JSON 与集合的扩展方法（不含 WPF 类型）。
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Case-insensitive names let lower-case service fields fill properties of any casing.
        /// Numbers sent as strings, such as "12", still read into numeric properties. Relaxed
        /// escaping leaves Chinese text unescaped in the output.
        /// </summary>
        public static readonly JsonSerializerOptions JsonOptions = new()
        {
            PropertyNameCaseInsensitive = true,
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        /// <summary>
        /// Serializes by the runtime type, so properties of a derived class are written too; a null
        /// object is written as the JSON literal null.
        /// </summary>
        public static string Json(this object obj) => JsonSerializer.Serialize(obj, obj?.GetType() ?? typeof(object), JsonOptions);

        /// <summary>
        /// 反序列化；空串或不合法的 JSON 返回 default。
        /// </summary>
        public static T Json<T>(this string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return default;
            try
            {
                return JsonSerializer.Deserialize<T>(json, JsonOptions);
            }
            catch (JsonException)
            {
                return default;
            }
        }

        public static bool IsNullOrWhiteSpace(this string s) => string.IsNullOrWhiteSpace(s);

        /// <summary>
        /// 中国大陆 11 位手机号。
        /// </summary>
        public static bool IsPhone(this string s) => s != null && Regex.IsMatch(s, @"^1[3-9]\d{9}$");

        /// <summary>
        /// Only ASCII 0-9 count: "", "-1" and "1.5" all give false.
        /// </summary>
        public static bool IsNumber(this string s) => !string.IsNullOrEmpty(s) && s.All(char.IsAsciiDigit);

        /// <summary>
        /// Non-numeric or out-of-range input, such as "99999999999", gives 0.
        /// </summary>
        public static int ToInt32(this string s) => int.TryParse(s, out var v) ? v : 0;

        /// <summary>
        /// 可用于文件名的时间串，如 2024-05-01 13-20-05。
        /// </summary>
        public static string ToCommonStr(this DateTime time) => time.ToString("yyyy-MM-dd HH-mm-ss");

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source) action(item);
        }

        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items) collection.Add(item);
        }

        public static ObservableCollection<T> AddRange<T>(this IEnumerable<T> source) => new(source);

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source) => new(source);
    }
}
