/// <summary>
/// 消息框按钮
/// </summary>
public enum UguiMessageButton
{
    Ok,
    Canel
}
