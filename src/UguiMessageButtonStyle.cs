/// <summary>
/// 消息框按钮样式
/// </summary>
public enum UguiMessageButtonStyle
{
    Ok,
    OkAndCanel
}
