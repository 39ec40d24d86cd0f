using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 蓝牙打印机管理: wraps the printer plugin. The plugin answers the callback object by name
/// (SeachBlueResult, ConnPrinterResult, BlueConnStateResult); one instance per callback object.
/// </summary>
public class BlueToothManage
{
    private static Dictionary<string, BlueToothManage> Instances = new Dictionary<string, BlueToothManage>();
    private string ObjectName;

    //打印机插件 (looked up on each call, as the plugin may be loaded again)
    private AndroidJavaClass Printer
    {
        get { return new AndroidJavaClass("com.standin.bluetooth.Printer"); }
    }

    /// <summary>
    /// The printer last connected to, for the automatic reconnection.
    /// </summary>
    public string LastDeviceName = string.Empty;
    public string LastDeviceAddress = string.Empty;

    public bool IsConn
    {
        get { return Printer.CallStatic<bool>("IsConnected"); }
    }

    public static BlueToothManage getInstance(string gameObjectName)
    {
        BlueToothManage manage;
        if (!Instances.TryGetValue(gameObjectName, out manage))
        {
            manage = new BlueToothManage();
            manage.ObjectName = gameObjectName;
            Instances.Add(gameObjectName, manage);
        }
        return manage;
    }

    public void ReTryConn()
    {
        OpenPrint(LastDeviceName, LastDeviceAddress);
    }

    public void StartBlueToothSeach()
    {
        Printer.CallStatic("StartSearch", ObjectName);
    }

    public void CancelSeachBlueTooth()
    {
        Printer.CallStatic("CancelSearch", ObjectName);
    }

    public void OpenPrint(string deviceName, string deviceAddress)
    {
        LastDeviceName = deviceName;
        LastDeviceAddress = deviceAddress;
        Printer.CallStatic("Connect", ObjectName, deviceName, deviceAddress);
    }

    /// <summary>
    /// 0 ready, -1 out of paper, -2 cover open, -3 fault.
    /// </summary>
    public int GetPrintState()
    {
        return Printer.CallStatic<int>("GetPrintState");
    }

    /// <summary>
    /// Prints the 1-bit bitmap (Base64) copies times; the result is told through the callback object's NoticeBox / MessageBox.
    /// </summary>
    public void PrintBitmap(int width, int height, string base64Data, int copies)
    {
        bool printed = Printer.CallStatic<bool>("PrintBitmap", width, height, base64Data, copies);
        GameObject.Find(ObjectName).SendMessage(printed ? "NoticeBox" : "MessageBox", printed ? "Printing" : "Printing failed, please reconnect the printer");
    }

    public void CloseConn()
    {
        Printer.CallStatic("Disconnect", ObjectName);
    }
}
