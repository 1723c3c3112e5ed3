namespace ZalveLix.Models;

/// <summary>A multi-control session: one ws:// link per phone.</summary>
public class MultiControlModel
{
    public string sessionId { get; set; }
    public List<string> links { get; set; } = new();
    public long paasMasterId { get; set; }
}
