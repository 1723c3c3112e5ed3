using System.Collections.Concurrent;
using System.IO;
using System.Windows.Media.Imaging;
using Serilog;

namespace ZalveLix.Foundation;

/// <summary>
/// Images of the tiles, loaded once per URL (a local file, else an address Http resolves) and kept until RemoveHttps().
/// </summary>
public static class HttpImage
{
    private static readonly ConcurrentDictionary<string, Task<BitmapImage>> cache = new();

    /// <summary>The image, or null when the URL is empty or cannot be loaded.</summary>
    public static async Task<BitmapImage> Load(string url)
    {
        if (string.IsNullOrWhiteSpace(url)) return null;
        var task = cache.GetOrAdd(url, Download);
        var image = await task;
        if (image == null) cache.TryRemove(new KeyValuePair<string, Task<BitmapImage>>(url, task));
        return image;
    }

    /// <summary>Forgets every cached image.</summary>
    public static void RemoveHttps() => cache.Clear();

    private static async Task<BitmapImage> Download(string url)
    {
        try
        {
            var bytes = File.Exists(url) ? await File.ReadAllBytesAsync(url) : await Http.GetBytesAsync(url);
            if (bytes == null) return null;
            var image = new BitmapImage();
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = new MemoryStream(bytes);
            image.EndInit();
            image.Freeze();
            return image;
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "HttpImage.Load {Url}", url);
            return null;
        }
    }
}
