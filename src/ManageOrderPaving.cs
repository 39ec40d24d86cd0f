/*
 * Fetches paving.xml from a server folder behind a waiting box, writes it into the brand temp
 * folder, and passes that folder to the base OrderPaving loader. A network error shows only a
 * message.
 */
using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// 订单管理中的铺贴表：先从服务器下载 paving.xml 再显示
/// </summary>
public class ManageOrderPaving : OrderPaving
{
    /// <summary>
    /// Declared with new, so only calls made through a ManageOrderPaving reference download first.
    /// </summary>
    public new void LoadPaving(string dirPath)
    {
        StartCoroutine(DownPaving(dirPath));
    }

    IEnumerator DownPaving(string url)
    {
        WWW Www = new WWW(url + "/paving.xml");
        UguiWaitingBox.Show("Get data...");
        yield return Www;
        UguiWaitingBox.Close();
        if (string.IsNullOrEmpty(Www.error))
        {
            string TempPath = GlobalClass.GetBrand_TempPath();
            File.WriteAllBytes(TempPath + "/paving.xml", Www.bytes);
            base.LoadPaving(TempPath);
        }
        else
        {
            UguiMessageBox.Show("Message", "Network connection error");
        }
    }
}
