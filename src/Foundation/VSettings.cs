/*
 * Loads the settings file once and hands out that single cached instance from Get. Save writes an
 * instance back as indented JSON. One lock guards both loading and writing.
 */
using System.IO;
using System.Text.Json;

namespace ZalveLix.Foundation
{
    /// <summary>
    /// 本地设置，保存在 V.UserDataDir 下的 settings.json。
    /// </summary>
    public class VSettings
    {
        private static readonly object locker = new();
        private static VSettings current;

        private static string FilePath => Path.Combine(V.UserDataDir, "settings.json");

        public string ItemViewSizeMode { get; set; }

        public string BaseUrl { get; set; } = "http://127.0.0.1:5080/";

        /// <summary>
        /// 登录令牌（登录服务不在本程序内，由此文件提供）。
        /// </summary>
        public string Token { get; set; } = "";

        public string ChannelCode { get; set; } = "";

        /// <summary>
        /// 无操作多少分钟后提示。
        /// </summary>
        public int NoneOpMinutes { get; set; } = 30;

        public static VSettings Get()
        {
            lock (locker)
            {
                if (current == null)
                {
                    // A missing file, or content that is blank or not valid JSON, leaves the
                    // defaults of a new instance, for example NoneOpMinutes 30.
                    current = File.Exists(FilePath) ? File.ReadAllText(FilePath).Json<VSettings>() : null;
                    current ??= new VSettings();
                }
                return current;
            }
        }

        public void Save()
        {
            lock (locker)
            {
                // Copies the shared options before adding indentation, so the shared JsonOptions
                // object is left unchanged.
                File.WriteAllText(FilePath, JsonSerializer.Serialize(this, new JsonSerializerOptions(Extensions.Extensions.JsonOptions) { WriteIndented = true }));
            }
        }
    }
}
