using System.Text.Json.Serialization;

namespace ZalveLix.Models;

public class PhoneGroupModel
{
    public int id { get; set; }
    public string groupName { get; set; }
    public int count { get; set; }
    /// <summary>Position in the locally saved group order.</summary>
    [JsonIgnore] public int DisplayOrder { get; set; }
}
