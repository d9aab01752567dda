// Stand-in for InputSimulator: a modified keystroke sent with user32 keybd_event (modifiers down, key, all up).
using System.Collections.Generic;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using WindowsInput.Native;

namespace WindowsInput
{
    public class InputSimulator
    {
        public KeyboardSimulator Keyboard { get; } = new KeyboardSimulator();
    }

    public class KeyboardSimulator
    {
        private const uint KeyUp = 0x0002;

        [DllImport("user32.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

        public KeyboardSimulator ModifiedKeyStroke(IEnumerable<VirtualKeyCode> modifierKeyCodes, VirtualKeyCode keyCode)
        {
            var modifiers = modifierKeyCodes.ToArray();
            // Keys go by separate keybd_event calls, not InputSimulator's single SendInput batch,
            // and lack its extended-key flag for LEFT, RIGHT and LWIN.
            foreach (var key in modifiers.Concat(new[] { keyCode }))
                keybd_event((byte)key, 0, 0, UIntPtr.Zero);
            foreach (var key in new[] { keyCode }.Concat(modifiers.Reverse()))
                keybd_event((byte)key, 0, KeyUp, UIntPtr.Zero);
            return this;
        }
    }
}
