/*
 * Static application state and helpers: the main window, the user options, the open phone windows
 * by id, server time, the data folder and the version, plus JSON path reading and RSA password
 * encryption. ChannelCode and AuthorizationHeader read VSettings again on every access.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Windows;

namespace ZalveLix
{
    /// <summary>
    /// 全局状态与常用方法。
    /// </summary>
    public static partial class V
    {
        private static ConcurrentDictionary<long, Window> openedWindows;

        public static UserOptions UserOptions { get; set; } = new();

        public static MainWindow MainWindow { get; set; }

        /// <summary>
        /// 已打开的云机窗口，按云机 id。首次使用时才创建，以免加载 V 时就触及 WPF 类型。
        /// </summary>
        public static ConcurrentDictionary<long, Window> OpenedWindows => LazyInitializer.EnsureInitialized(ref openedWindows);

        public static DateTime ServerTime { get; set; } = DateTime.Now;

        public static string UserDataDir
        {
            get
            {
                // ZALVELIX_DATA overrides the folder. If it is blank or unset,
                // LocalApplicationData\ZalveLix is used, and the folder is created on each read.
                var dir = Environment.GetEnvironmentVariable("ZALVELIX_DATA");
                if (string.IsNullOrWhiteSpace(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZalveLix");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string ChannelCode => VSettings.Get().ChannelCode;

        public static string AuthorizationHeader => VSettings.Get().Token;

        public static string Version => typeof(V).Assembly.GetName().Version?.ToString(3);

        public static IComparer<string> NaturalSortComparer => VNaturalSortComparer.Instance;

        public static DateTime GetDateTimeUTC1970FromTicks(long ticks)
        {
            // Ticks are 100 ns units counted from the Unix epoch in UTC. For example, 10,000,000
            // ticks is one second past the epoch, shown in local time.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddTicks(ticks).ToLocalTime();
        }

        /// <summary>
        /// 用服务端的公钥（PEM）加密密码，RSA PKCS#1 v1.5，返回 base64。
        /// </summary>
        public static async Task<string> GetRsaPassword(string password)
        {
            var pem = await VLogic.GetRsaPublicKey();
            using var rsa = RSA.Create();
            rsa.ImportFromPem(pem);
            // A null password is encrypted as an empty string.
            return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(password ?? ""), RSAEncryptionPadding.Pkcs1));
        }

        public static JsonElement ParseElement(string json)
        {
            using var doc = JsonDocument.Parse(json);
            // Clone detaches the element from the document, which the using statement disposes.
            return doc.RootElement.Clone();
        }

        /// <summary>
        /// 按点分路径（如 "data.taskId"）取值并反序列化；路径不存在时返回 default。
        /// </summary>
        public static T As<T>(JsonElement element, string path)
        {
            // Empty segments are dropped, so "data..id" reads like "data.id" and an empty path
            // returns the root.
            foreach (var name in path.Split('.', StringSplitOptions.RemoveEmptyEntries))
            {
                // A missing name, or a value that is not an object partway along the path, returns
                // default.
                if (element.ValueKind != JsonValueKind.Object || !element.TryGetProperty(name, out element))
                    return default;
            }
            if (element.ValueKind is JsonValueKind.Null or JsonValueKind.Undefined)
                return default;
            // When a string is asked for, a number or object comes back as its raw JSON text: 5
            // gives "5".
            if (typeof(T) == typeof(string) && element.ValueKind != JsonValueKind.String)
                return (T)(object)element.GetRawText();
            return element.Deserialize<T>(Extensions.JsonOptions);
        }

        // A DependencyObject constraint here would make loading V need WPF (tests load V without it).
        public static T FindVisualChild<T>(DependencyObject parent) where T : class => parent.FindVisualChild<T>();
    }
}
