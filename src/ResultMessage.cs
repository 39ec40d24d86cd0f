/// <summary>
/// 蓝牙打印机回调消息 (JSON sent by the printer plugin)
/// </summary>
[System.Serializable]
public class ResultMessage
{
    public string mCode;
    public string deviceName;
    public string deviceAddress;
}
