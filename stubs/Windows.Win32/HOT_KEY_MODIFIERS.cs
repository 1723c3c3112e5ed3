// Stand-in for the HOT_KEY_MODIFIERS enum that Microsoft.Windows.CsWin32 would generate.
namespace Windows.Win32.UI.Input.KeyboardAndMouse
{
    [Flags]
    public enum HOT_KEY_MODIFIERS : uint
    {
        MOD_ALT = 0x0001,
        MOD_CONTROL = 0x0002,
        MOD_SHIFT = 0x0004,
        MOD_WIN = 0x0008,
        MOD_NOREPEAT = 0x4000,
    }
}
