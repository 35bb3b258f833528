/// <summary>
/// 交付機を操作するクラス
/// </summary>
public static class Koufuki
{
    /// <summary>
    /// 接続
    /// </summary>
    /// <returns>結果</returns>
    public static bool Connect()
    {
        // Each operation logs any exception and reports failure as false instead of throwing.
        bool result = false;

        try {
            // The interface is opened before the mode is set to 1, while Disconnect does the
            // reverse, setting mode 0 before closing.
            Ba7n.IfOpen();
            Ba7n.ModeSetting(new Ba7n.T_MODE { m_Mode = 1 });
            result = true;
        }
        catch (System.Exception ex) {
            MyLogger.Logging("発券君", "ERROR", "交付機：" + ex.Message);
        }

        return result;
    }

    /// <summary>
    /// 切断
    /// </summary>
    public static bool Disconnect()
    {
        bool result = false;

        try {
            Ba7n.ModeSetting(new Ba7n.T_MODE { m_Mode = 0 });
            Ba7n.IfClose();
            result = true;
        }
        catch (System.Exception ex) {
            MyLogger.Logging("発券君", "ERROR", "交付機：" + ex.Message);
        }

        return result;
    }

    /// <summary>
    /// 発券
    /// </summary>
    /// <param name="gender">受付票に印字する性別の種類</param>
    public static bool Ticket(GenderType gender)
    {
        bool result = false;

        try {
            // Polls every 500 ms with no limit until the device stops reporting busy.
            while (Ba7n.isBusy()) {
                System.Threading.Tasks.Task.Delay(500).Wait();
            }
            DeliverProc((int)gender);
            result = true;
        }
        catch (System.Exception ex) {
            MyLogger.Logging("発券君", "ERROR", "交付機：" + ex.Message);
        }

        return result;
    }

    /// <summary>
    /// 発券処理
    /// </summary>
    /// <param name="gender">受付票に印字する性別の種類</param>
    private static void DeliverProc(int gender)
    {
        Ba7n.T_ACTION action = new Ba7n.T_ACTION { m_Action = 0 };

        // Gender 0 sets bit 0x04 and gender 1 sets bit 0x02; any other value leaves the action at
        // 0, and Action is still called.
        switch (gender)
        {
            case 0:
                action.m_Action |= 0x04;
                break;
            case 1:
                action.m_Action |= 0x02;
                break;
            default:
                break;
        }

        Ba7n.Action(action);
    }
}
