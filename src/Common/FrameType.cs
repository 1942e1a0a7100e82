namespace BetterInfoUI.Common;

/// <summary>
/// 帧类型枚举
/// </summary>
public enum FrameType
{
    /// <summary>
    /// 正常帧（FPS >= 30）
    /// </summary>
    Normal = 0,

    /// <summary>
    /// 轻度卡顿（FPS >= 15）
    /// </summary>
    Lag = 1,

    /// <summary>
    /// 严重卡顿（FPS < 15）
    /// </summary>
    CriticalLag = 2
}
