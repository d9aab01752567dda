// Stand-in for InputSimulator's key codes: the Win32 virtual-key values the callers use.
namespace WindowsInput.Native
{
    public enum VirtualKeyCode
    {
        SHIFT = 0x10,
        LEFT = 0x25,
        RIGHT = 0x27,
        LWIN = 0x5B
    }
}
