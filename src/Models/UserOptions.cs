/*
 * Holds list, shortcut-key, window-size and exit preferences. The initialisers give a fresh row
 * these defaults: the 480 window centred on screen, the all-phones list expanded, and A as the
 * shortcut key.
 */
namespace ZalveLix.Models;

/// <summary>The user's settings, one SQLite row.</summary>
public class UserOptions
{
    public long Id { get; set; }
    public int PhoneListOrder { get; set; }
    public bool IsListMoreGroup { get; set; }
    public bool IsListMoreAll { get; set; } = true;
    public bool MultiWinSelectModeNoTips { get; set; }
    public bool IsShortcutKey { get; set; }
    public string ShortcutKey { get; set; } = "A";
    public bool Is480Window { get; set; } = true;
    public bool Is320Window { get; set; }
    public bool IsCustomWindow { get; set; }
    /// <summary>
    /// Text form of the custom size; it stays null until one is set.
    /// </summary>
    public string WindowSize { get; set; }
    public bool IsCenterWindow { get; set; } = true;
    public bool IsOverlayWindow { get; set; }
    public bool IsPosWindow { get; set; }
    public bool WhetherToExitDirectly { get; set; }
}
