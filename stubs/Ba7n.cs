// Stand-in for the ballot dispenser's device API (Ba7n). The dispenser cannot be had here: this
// class only writes each call, with its values, to the console, so a run shows what the dispenser
// was told. It is never busy and never fails.
using System;

/// <summary>
/// 交付機デバイスAPIの代替
/// </summary>
public static class Ba7n
{
    /// <summary>
    /// 動作モード
    /// </summary>
    public struct T_MODE
    {
        public int m_Mode;
    }

    /// <summary>
    /// 動作指示（ビット）
    /// </summary>
    public struct T_ACTION
    {
        public int m_Action;
    }

    public static void IfOpen()
    {
        Console.WriteLine("Ba7n.IfOpen");
    }

    public static void IfClose()
    {
        Console.WriteLine("Ba7n.IfClose");
    }

    public static void ModeSetting(T_MODE mode)
    {
        Console.WriteLine($"Ba7n.ModeSetting m_Mode={mode.m_Mode}");
    }

    public static bool isBusy()
    {
        return false;
    }

    public static void Action(T_ACTION action)
    {
        Console.WriteLine($"Ba7n.Action m_Action=0x{action.m_Action:X2}");
    }
}
