/*
 * Holds the four keys that steer a mapped joystick, written to JSON by key name, and tells whether
 * a pressed key is one of them.
 */
using System.Text.Json.Serialization;
using System.Windows.Input;

namespace ZalveLix.Models;

/// <summary>
/// The joystick's direction keys, W/S/A/D unless keymapping.json names others.
/// </summary>
public class JoystickKeyConfig
{
    [JsonConverter(typeof(JsonStringEnumConverter<Key>))]
    public Key UpKey { get; set; } = Key.W;

    [JsonConverter(typeof(JsonStringEnumConverter<Key>))]
    public Key DownKey { get; set; } = Key.S;

    [JsonConverter(typeof(JsonStringEnumConverter<Key>))]
    public Key LeftKey { get; set; } = Key.A;

    [JsonConverter(typeof(JsonStringEnumConverter<Key>))]
    public Key RightKey { get; set; } = Key.D;

    /// <summary>
    /// Compares against all four properties, so a key assigned to two directions still matches.
    /// </summary>
    public bool IsJoystickKey(Key key) => key == UpKey || key == DownKey || key == LeftKey || key == RightKey;
}
