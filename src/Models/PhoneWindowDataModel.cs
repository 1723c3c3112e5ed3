namespace ZalveLix.Models;

/// <summary>Saved position and size of a phone's stream window (SQLite row keyed by phone id).</summary>
public class PhoneWindowDataModel
{
    public long Id { get; set; }
    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
}
