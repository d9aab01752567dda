namespace JaltaRen
{
    /// <summary>
    /// SendInput 的输入类型
    /// </summary>
    public enum InputType
    {
        INPUT_KEYBOARD = 1
    }

    /// <summary>
    /// 虚拟键码
    /// </summary>
    public enum KeyBDEventType
    {
        VK_M = 0x4D,
        VK_P = 0x50,
        VK_CTRL_LEFT = 0xA2
    }

    public enum KeyEventF
    {
        KEYEVENTF_KEYUP = 0x0002
    }
}
