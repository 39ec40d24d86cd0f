/*
 * Drives a Bluetooth label-printing window. Show instantiates the canvas prefab and hands it the
 * label texture. Start loads a device-name filter from an encrypted brand XML file, and it
 * reconnects to the last printer when one is remembered but not connected. Search, connection and
 * connection-state events arrive as JSON strings at the private result handlers, which update the
 * device list, the status text and the print button. Devices maps each found address to its name,
 * and each list item is named after its address, which is how Conn finds the chosen printer.
 * Printing checks the printer state, packs the texture into one bit per pixel and sends it with
 * the copy count.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Xml;

/// <summary>
/// 蓝牙打印控制类
/// </summary>
public class BlueToothPrintController : MonoBehaviour {

    /// <summary>
    /// Label image to preview and print; Show sets it before Start reads it.
    /// </summary>
    public Texture2D PrintTexture;
    [Header("设置部分")]
    //设置部分
    public GameObject SetWindows;
    public Image PreviewImage;
    public Button AddBtn;
    public Button MinusBtn;
    public InputField NumberInputField;
    public Text ConnDeviceText;
    public Button PrintSubmitBtn;
    [Header("搜索部分")]
    //搜索部分
    public GameObject SeachWindows;
    public GameObject SeachBtn;
    public GameObject SeachLoading;
    public RectTransform DeviceList;
    public Button ConnBtn;

    //蓝牙搜索和配对类
    private BlueToothManage blueToothManage;
    //打印编码格式
    public string PrintCodeType = "TSPL";

    //蓝牙设备名称选择
    private Dictionary<string, string> Devices = new Dictionary<string, string>();

    //蓝牙名称集合
    private List<string> BlueToothNames = new List<string>();

    public static void Show(Texture2D texture)
    {
        GameObject _Windows = Instantiate(Resources.Load("BlueToothPrintCanvas")) as GameObject;
        // A clone is otherwise named with a (Clone) suffix; Start passes this name to
        // BlueToothManage.getInstance, so it is fixed here before Start runs.
        _Windows.name = "BlueToothPrintCanvas";
        // Instantiate runs Awake at once but Start only later, so the texture set here is in place
        // when Start builds the preview sprite.
        _Windows.GetComponent<BlueToothPrintController>().PrintTexture = texture;
    }

    // Use this for initialization
    void Start () {
        //加载蓝牙打印机的名称
        LoadBlueToothNames();
        //打印提交按钮
        PrintSubmitBtn.interactable = false;

        Debug.Log(gameObject.name);
        // The sprite covers the whole texture with a centred pivot; PrintTexture must already be
        // set, as Show does.
        PreviewImage.sprite = Sprite.Create(PrintTexture, new Rect(0, 0, PrintTexture.width, PrintTexture.height), new Vector2(0.5f, 0.5f));
        blueToothManage = BlueToothManage.getInstance(gameObject.name);
        // Reconnect only when the manager is not connected yet still holds a previous device
        // address.
        if(blueToothManage.IsConn == false && string.IsNullOrEmpty(blueToothManage.LastDeviceAddress) == false)
        {
            StartCoroutine(IRetryConn());
        }
    }
    /// <summary>
    /// 读取xml加载蓝牙名称
    /// </summary>
    private void LoadBlueToothNames()
    {
        string Brand_FilePath = GlobalClass.GetBrand_FilePath();
        string path = Brand_FilePath + "/xml/BlueTooth.xml";
        if (File.Exists(path))
        {
            // The key is the first 8 characters of GlobalClass.MD5Encrypt applied to the brand,
            // lowercased; it is passed with the file text to GlobalClass.DESCodePHP.
            string key = GlobalClass.MD5Encrypt(UserDataHelper.Brand).ToLower().Substring(0, 8);
            string text_secret = File.ReadAllText(path);
            string text = GlobalClass.DESCodePHP(text_secret, key);
            // A failed decode or parse is swallowed; names added before the failure are kept.
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(text);
                // Only direct children of the root note element are read, and only those with a
                // present, non-empty name attribute; duplicates are kept.
                XmlNodeList childNodes = xmlDocument.SelectSingleNode("note").ChildNodes;
                foreach (XmlNode xmlNode in childNodes)
                {
                    if (xmlNode.Attributes["name"] != null && xmlNode.Attributes["name"].Value != string.Empty)
                    {
                        BlueToothNames.Add(xmlNode.Attributes["name"].Value);
                    }
                }
            }
            catch
            {
            }
        }
        
        // With no file, a failed parse or no usable names, the filter falls back to the single
        // entry PZB, so the name list is never empty.
        if (BlueToothNames.Count == 0)
        {
            BlueToothNames.Add("PZB");
        }
    }
    /// <summary>
    /// 打开页面感，感觉像是右上角有蓝牙连接，自动让他重新连接下
    /// </summary>
    /// <returns></returns>
    IEnumerator IRetryConn()
    {
        // Waits one frame before showing the notice and starting the reconnect.
        yield return null;
        UguiNoticeBox.Show("Automatic reconnection");
        blueToothManage.ReTryConn();
    }

    /// <summary>
    /// 开始蓝牙搜索
    /// </summary>
    public void StartBlueToothSeach()
    {
        blueToothManage.StartBlueToothSeach();
    }
    /// <summary>
    /// 蓝牙搜索结果回调
    /// </summary>
    /// <param name="Result"></param>
    private void SeachBlueResult(string Result)
    {
        // Result is a JSON string with mCode and, for found devices, deviceName and deviceAddress;
        // codes not listed below are ignored.
        ResultMessage _ResultMessage = JsonUtility.FromJson<ResultMessage>(Result);
        switch (_ResultMessage.mCode)
        {
            case "SeachBlueStart"://开始搜索
                SeachBtn.SetActive(false);
                SeachLoading.SetActive(true);
                // A new search clears both the address map and the list items so the two stay in
                // step.
                Devices.Clear();
                ClearList(DeviceList);
                break;
            case "SeachBlueEnd"://搜索结束
                SeachBtn.SetActive(true);
                SeachLoading.SetActive(false);
                break;
            case "SeachBlueResult"://有蓝牙设备搜索到
                // A device is listed once per search, keyed by address, and only if its name
                // passes the filter.
                if (ContainsBlueToothName(_ResultMessage.deviceName) && Devices.ContainsKey(_ResultMessage.deviceAddress) == false)
                {
                    Devices.Add(_ResultMessage.deviceAddress, _ResultMessage.deviceName);
                    AddDeviceItem(_ResultMessage.deviceName, _ResultMessage.deviceAddress);
                }
                break;
        }
    }
    /// <summary>
    /// 判断蓝牙名称是否是指定的蓝牙名称，过滤蓝牙
    /// </summary>
    /// <param name="BlueToothName"></param>
    /// <returns></returns>
    private bool ContainsBlueToothName(string BlueToothName)
    {
        bool result = false;
        for (int i = 0; i < BlueToothNames.Count; i++)
        {
            // Case-insensitive substring match: entry abc accepts XABC-01. The first match ends
            // the loop, and since the loader never stores an empty entry, an empty device name
            // matches nothing.
            if (BlueToothName.ToLower().Contains(BlueToothNames[i].ToLower()))
            {
                result = true;
                break;
            }
        }
        return result;
    }
    /// <summary>
    /// 搜索添加Toggle Item项
    /// </summary>
    /// <param name="deviceName">名称</param>
    /// <param name="deviceAddress">地址</param>
    private void AddDeviceItem(string deviceName,string deviceAddress)
    {
        GameObject Item = Instantiate(Resources.Load("BlueItem")) as GameObject;
        // The item is named after the device address; Conn reads it back from the selected toggle
        // to look up Devices.
        Item.name = deviceAddress;
        Item.transform.Find("Text").GetComponent<Text>().text = "Name："+ deviceName + "\nAddress：" + deviceAddress;
        Item.transform.SetParent(DeviceList,false);
        // Joining the list's ToggleGroup keeps at most one device switched on.
        Item.GetComponent<Toggle>().group = DeviceList.GetComponent<ToggleGroup>();
    }
    /// <summary>
    /// 连接打印机
    /// </summary>
    public void Conn()
    {
        string deviceName = string.Empty;
        string deviceAddress = string.Empty;
        // Takes the first toggle that is on, which is the group's selection.
        for (int i = 0; i < DeviceList.childCount; i++)
        {
            Toggle toggle = DeviceList.GetChild(i).GetComponent<Toggle>();
            if (toggle.isOn)
            {
                deviceAddress = toggle.name;
                break;
            }
        }
        if (deviceAddress != string.Empty)
        {
            // The list stays in its connecting state, with Connect disabled, until
            // ConnPrinterResult resets it.
            SeachBtn.SetActive(false);
            SeachLoading.SetActive(true);
            SeachLoading.transform.Find("Text").GetComponent<Text>().text = "Connecting the printer...";
            ConnBtn.interactable = false;
            deviceName = Devices[deviceAddress];
            // The running search is cancelled before the connection is opened.
            blueToothManage.CancelSeachBlueTooth();
            blueToothManage.OpenPrint(deviceName,deviceAddress);
        }
        else
        {
            //选择提示
            UguiMessageBox.Show("Message", "Please select the device to connect");
        }
    }
    /// <summary>
    /// 取消蓝牙搜索
    /// </summary>
    public void SeachCancel()
    {
        SeachWindows.SetActive(false);
        SetWindows.SetActive(true);
        SeachBtn.SetActive(true);
        SeachLoading.SetActive(false);
        SeachLoading.transform.Find("Text").GetComponent<Text>().text = "Search...";
        ConnBtn.interactable = true;
        blueToothManage.CancelSeachBlueTooth();
    }
    /// <summary>
    /// 接受连接打印机的结果
    /// </summary>
    /// <param name="Result"></param>
    private void ConnPrinterResult(string Result)
    {
        ResultMessage _ResultMessage = JsonUtility.FromJson<ResultMessage>(Result);
        // Search controls are restored for both outcomes before the code is checked.
        ConnBtn.interactable = true;
        SeachBtn.SetActive(true);
        SeachLoading.SetActive(false);
        SeachLoading.transform.Find("Text").GetComponent<Text>().text = "Search...";
        switch (_ResultMessage.mCode)
        {
            case "ConnSuccess":
                // SeachCancel switches back to the settings window and stops any search.
                SeachCancel();
                UguiNoticeBox.Show("Printer connection success");
                // The status text comes from the manager's last device, not from the list
                // selection.
                ConnDeviceText.text = blueToothManage.LastDeviceName + "\n" + blueToothManage.LastDeviceAddress;
                PrintSubmitBtn.interactable = true;
                break;
            case "ConnFailed":
                UguiMessageBox.Show("Message", "Printer connection failed, please try again");
                break;
        }
    }
    /// <summary>
    /// 接受蓝牙连接状态变化的结果
    /// </summary>
    /// <param name="Result"></param>
    private void BlueConnStateResult(string Result)
    {
        ResultMessage _ResultMessage = JsonUtility.FromJson<ResultMessage>(Result);
        switch (_ResultMessage.mCode)
        {
            // Only a disconnect is acted on: the status reverts and printing stays disabled until
            // the next ConnSuccess.
            case "DisConn":
                ConnDeviceText.text = "Unconnected";
                PrintSubmitBtn.interactable = false;
                break;
        }
    }
    /// <summary>
    /// 显蓝牙搜索界面
    /// </summary>
    public void ShowSeachWidows()
    {
        SetWindows.SetActive(false);
        SeachWindows.SetActive(true);
        // A new search starts each time the search window opens.
        StartBlueToothSeach();
    }
    /// <summary>
    /// 份数增减
    /// </summary>
    /// <param name="Btn"></param>
    public void NumberChange(Button Btn)
    {
        if (NumberInputField.text != string.Empty)
        {
            // Example: text 2 with Minus gives 1 and disables Minus, and Minus at 1 leaves 1. Any
            // other button name only refreshes Minus's state.
            int number = int.Parse(NumberInputField.text);
            switch (Btn.name)
            {
                case "Add": number++; break;
                case "Minus": if (number > 1) { number--; }; break;
            }
            MinusBtn.interactable = number > 1;
            NumberInputField.text = number.ToString();
        }
    }
    /// <summary>
    /// 文本编辑结束回调
    /// </summary>
    /// <param name="IField"></param>
    public void NumberInputFieldEdit(InputField IField)
    {
        // Empty, non-numeric, zero or negative text is reset to 1; Minus is enabled only above 1.
        int number;
        if (!int.TryParse(IField.text, out number) || number < 1)
        {
            IField.text = "1";
            MinusBtn.interactable = false;
        }
        else
        {
            MinusBtn.interactable = number > 1;
        }
    }
    /// <summary>
    /// 打印编码格式的变化
    /// </summary>
    /// <param name="Tog"></param>
    public void CodeTypeChange(Toggle Tog)
    {
        // Only the toggle being switched on updates the format, with its GameObject name as the
        // value; PrintSumbit sends data only when that value is TSPL.
        if (Tog.isOn)
        {
            PrintCodeType = Tog.name;
        }
    }
    /// <summary>
    /// 打印提交
    /// 
    /// </summary>
    public void PrintSumbit()
    {
        // State 0 means ready and -1 to -3 each show a message; any other value does nothing.
        int printerState = blueToothManage.GetPrintState();
        switch (printerState)
        {
            //打印机状态正常
            case 0:
                if(PrintCodeType == "TSPL")
                {
                    // The texture is packed at threshold 128, Base64-encoded and sent with its
                    // size and the copy count from the input field.
                    blueToothManage.PrintBitmap(PrintTexture.width, PrintTexture.height, System.Convert.ToBase64String(convertToBMW(PrintTexture, 128)), int.Parse(NumberInputField.text));
                }
                break;
            case -1://打印机缺纸
                UguiMessageBox.Show("Message", "Printer out of paper");
                break;
            case -2://打印机上纸盖未盖
                UguiMessageBox.Show("Message", "Please close the cover of the printer paper");
                break;
            case -3://打印机未知故障
                UguiMessageBox.Show("Message", "Printer unknown error");
                break;
        }
    }
    /// <summary>
    /// 关闭蓝牙连接
    /// </summary>
    public void Close()
    {
        // The connection is closed only if it is open; the window is destroyed either way.
        if (blueToothManage.IsConn)
        {
            blueToothManage.CloseConn();
        }
        Destroy(gameObject);
    }
    /// <summary>
    /// 清理列表
    /// </summary>
    /// <param name="List"></param>
    void ClearList(RectTransform List)
    {
        for (int i = 0; i < List.childCount; i++)
        {
            // Destroy takes effect at the end of the frame, so the children are also detached
            // below; this drops childCount to 0 at once, and Conn and new items never see dying
            // entries.
            Destroy(List.GetChild(i).gameObject);
        }
        List.DetachChildren();
        Resources.UnloadUnusedAssets();
    }
    /// <summary>
    /// 通知框
    /// </summary>
    /// <param name="Message"></param>
    public void NoticeBox(string Message)
    {
        // Public string entry points for showing a notice box or a message box.
        UguiNoticeBox.Show(Message);
    }
    /// <summary>
    /// 消息框
    /// </summary>
    /// <param name="Message"></param>
    public void MessageBox(string Message)
    {
        UguiMessageBox.Show("Message",Message);
    }

    /// <summary>
    /// Texture2D转成byte[]
    /// 
    /// </summary>
    /// <param name="tex">灰色图片</param>
    /// <param name="concentration">打印浓度值</param>
    /// <returns></returns>
	public static byte[] convertToBMW(Texture2D tex, int concentration)
    {
        // Thresholds outside 1 to 254 fall back to 128; for example, 0 and 255 both become 128.
        if (concentration <= 0 || concentration >= 255)
        {
            concentration = 128;
        }
        int width = tex.width;
        // Only whole bytes are used: a 203-pixel-wide texture gives 25 bytes per row, and its 3
        // rightmost columns are never read.
        int bytewidth = width / 8;
        int height = tex.height;

        byte[] data;
        data = new byte[bytewidth * height];
        int[] colorBinarySet = new int[8];
        // Rows are read from texture row 0, the bottom row in Unity's coordinates, upward.
        for (int h = 0; h < height; h++)
        {
            for (int w = 0; w < bytewidth; w++)
            {
                for (int i = 0; i < 8; i++)
                {
                    Color32 color = tex.GetPixel(w * 8 + i, h);
                    int gray = Mathf.FloorToInt(color.r * 0.299f + color.g * 0.587f + color.b * 0.114f);	//等于公式  Gray = R*0.3+G*0.59+B*0.11
                    // Pixels lighter than the threshold become 1: gray 200 against 128 gives 1,
                    // and black gives 0.
                    if (gray > concentration)//灰度值要与打印机浓度相对应，浓度取值在0-255之间
                        gray = 1;
                    else
                        gray = 0;
                    colorBinarySet[i] = gray;
                }
                // Pixel i of the group goes into bit i, so the leftmost pixel of each group is the
                // lowest bit.
                byte setbyte = (byte)(colorBinarySet[7] * 128 + colorBinarySet[6] * 64 + colorBinarySet[5] * 32 + colorBinarySet[4] * 16 + colorBinarySet[3] * 8 + colorBinarySet[2] * 4 + colorBinarySet[1] * 2 + colorBinarySet[0]);//打印机用8位补一个字节，每一位表示一个点
                // Byte groups are stored in reverse order within the row: group w lands at index
                // bytewidth-1-w, so with 25 bytes the leftmost group is the row's last byte.
                data[bytewidth * h + (bytewidth - 1 - w)] = setbyte;//图片编码是自底向上，每行从左往右排列点
            }
        }
        return data;
    }


    public static byte[] draw2PxPoint(Texture2D tex)
    {
        // The size is the larger of pixels/8 plus 1000 and 3 setup bytes plus, for each 24-row
        // band, 5 command bytes, 3 bytes per column and a line feed. For 200 by 50 that is 2250
        // against 3+3*606=1821, so 2250; unused tail bytes stay 0 and are returned too.
        int length = Mathf.Max(((tex.width * tex.height) / 8) + 1000, 3 + Mathf.CeilToInt(tex.height / 24f) * (tex.width * 3 + 6));
        byte[] data = new byte[length];
        int k = 0;
        //init command
        data[k++] = 0x1B;
        // ESC 3 0 sets the ESC/POS line spacing to zero, so consecutive bands print without gaps.
        data[k++] = 0x33;
        data[k++] = 0x00;
        int[] Result = new int[8];
        // Float division also counts a partial band: height 50 gives bands 0, 1 and 2.
        for (int p = 0; p < (tex.height / 24f); p++)
        {
            data[k++] = 0x1B;
            data[k++] = 0x2A;
            // ESC * with mode 33 is the ESC/POS 24-dot double-density bit image; nL and nH give
            // the column count, low byte first.
            data[k++] = 33;
            data[k++] = (byte)(tex.width % 256);  //nL
            data[k++] = (byte)(tex.width / 256);  //nH

            // Columns are emitted from the right edge to the left.
            for (int w = tex.width - 1; w >= 0; w--)
            {
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        Color32 c = tex.GetPixel(w, (p * 24) + i * 8 + j);
                        int grey = Mathf.FloorToInt(c.r * 0.299f + c.g * 0.587f + c.b * 0.114f);
                        // Here dark pixels become 1, the reverse of convertToBMW.
                        if (grey < 128)
                        {
                            Result[j] = 1;
                        }
                        else
                        {
                            Result[j] = 0;
                        }
                    }
                    //24dot LSB
                    data[k] = (byte)(Result[0] * 128 + Result[1] * 64 + Result[2] * 32 + Result[3] * 16 + Result[4] * 8 + Result[5] * 4 + Result[6] * 2 + Result[7]);
                    k++;
                }
            }
            // A line feed ends each band.
            data[k++] = 10;//换行
        }
        return data;
    }
}
