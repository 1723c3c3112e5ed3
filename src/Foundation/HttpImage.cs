using System.Collections.Concurrent;
using System.IO;
using System.Windows.Media.Imaging;
using Serilog;

namespace ZalveLix.Foundation;

/// <summary>
/// The tiles' preview images, fetched from the service into temporary files: each is read into memory, so its file
/// is not held open, and RemoveHttps deletes the files still on disk.
/// </summary>
public static class HttpImage
{
    private static readonly ConcurrentDictionary<string, byte> files = new();

    public static async Task<BitmapImage> Load(string file)
    {
        files.TryAdd(file, 0);
        var image = new BitmapImage();
        image.BeginInit();
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.StreamSource = new MemoryStream(await File.ReadAllBytesAsync(file));
        image.EndInit();
        image.Freeze();
        return image;
    }

    public static void RemoveHttps()
    {
        foreach (var file in files.Keys)
        {
            try { File.Delete(file); }
            catch (IOException ex) { Log.Warning(ex, "RemoveHttps {File}", file); }
            files.TryRemove(file, out _);
        }
    }
}
