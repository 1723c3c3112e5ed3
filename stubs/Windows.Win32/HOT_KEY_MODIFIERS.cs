// Stand-in for the HOT_KEY_MODIFIERS enum that Microsoft.Windows.CsWin32 would generate.
namespace Windows.Win32.UI.Input.KeyboardAndMouse
{
    [Flags]
    public enum HOT_KEY_MODIFIERS : uint
    {
        MOD_CONTROL = 0x0002,
    }
}
