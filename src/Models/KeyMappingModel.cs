using System.Text.Json.Serialization;
using System.Windows.Input;

namespace ZalveLix.Models;

/// <summary>
/// One entry of keymapping.json: Type 1 is a key tapping CenterPosition, Type 2 a joystick that
/// drags from CenterPosition towards the eight edge points.
/// </summary>
public class KeyMappingModel
{
    public int Type { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public PointEx CenterPosition { get; set; }
    public PointEx TopPosition { get; set; }
    public PointEx BottomPosition { get; set; }
    public PointEx LeftPosition { get; set; }
    public PointEx RightPosition { get; set; }
    public PointEx TopLeftPosition { get; set; }
    public PointEx TopRightPosition { get; set; }
    public PointEx BottomLeftPosition { get; set; }
    public PointEx BottomRightPosition { get; set; }
    public JoystickKeyConfig JoystickKeys { get; set; }

    [JsonConverter(typeof(JsonStringEnumConverter<Key>))]
    public Key MappedKey { get; set; }
}
