/*
 * Runs the order screen for a saved plan. SetOrderInformation loads the plan's scene image and
 * paving.xml, builds one product row per product id, and connects each row's price-change, preview
 * and delete events back to this controller. CalculateTotal keeps the Total text and OrderTotal in
 * step with the rows and the other-expenses field. Delivery details come from typed input, the
 * customer list or a QR code, and Sumbit checks them before posting the order form to
 * GlobalClass.NetworkApi. The UI references cached in Start are shared by every method, so Start
 * must run before any of them, and CloseOrderWindows resets all order state.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.IO;
using System.Xml;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// 下单主控制
/// </summary>
public class OrderController : MonoBehaviour
{
    public static OrderController Init;

    //主窗口
    public RectTransform UIWindows;
    //订单窗口
    public RectTransform OrderWindows;
    //订单界面
    public RectTransform OrderUI;

    //铺贴界面脚本
    public OrderPaving PavingInit;

    //网络地扯
    public string NetAddressUrl;


    //场景截图
    private Image SceneImage;
    //产品列表
    private RectTransform ProductList;
    //产品列表ScrollRect
    private ScrollRect ProductScrollRect;
    //删除产品开关
    private Toggle DeleteProductSwitch;
    //其他费用
    private InputField OtherExpenses;
    //合计
    private Text Total;

    //姓名输入
    private InputField NameInput;
    //电话输入
    private InputField PhoneInput;
    //地址输入
    private InputField AddressInput;
    //备注
    private InputField NoteInput;

    //收货资料展示文本
    private Text AddressText;
    //地址编辑文档
    private GameObject AddressEdit;
    //地址资料文档
    private GameObject AddressInformation;

    //方案存储路径
    private string PlanPath = string.Empty;
    //场景编码
    private string SceneNumber = string.Empty;

    //送货联系人姓名
    public string CustomerName;
    //送货联系人电话
    public string CustomerPhone;
    //送货地址
    public string CustomerAddress;

    //付运方式
    public string Way = "0";

    //总体
    public double OrderTotal;

    /// <summary>
    /// Only the first instance to wake is stored in Init; a later instance leaves Init pointing at
    /// the earlier one.
    /// </summary>
    void Awake()
    {
        if (Init == null)
        {
            Init = this;
        }
    }

    void Start()
    {
        // The paths are relative to OrderWindows. If a child is missing, GetComponent on the null
        // result throws here and leaves the cached field unset for every method below.
        SceneImage = OrderWindows.FindChild("Product/SceneImage").GetComponent<Image>();
        ProductList = OrderWindows.FindChild("Product/ProductPanel/Viewport/List").GetComponent<RectTransform>();
        ProductScrollRect = OrderWindows.FindChild("Product/ProductPanel").GetComponent<ScrollRect>();
        DeleteProductSwitch = OrderWindows.FindChild("Product/ProductEditor/DeleteProductBtn").GetComponent<Toggle>();
        OtherExpenses = OrderWindows.FindChild("Other/Expenses/ExpensesInputField").GetComponent<InputField>();
        Total = OrderWindows.FindChild("Other/Total/TotalText").GetComponent<Text>();

        NameInput = OrderWindows.FindChild("Other/Address/AddressEditor/NameInputField").GetComponent<InputField>();
        PhoneInput = OrderWindows.FindChild("Other/Address/AddressEditor/PhoneInputField").GetComponent<InputField>();
        AddressInput = OrderWindows.FindChild("Other/Address/AddressEditor/AddressInputField").GetComponent<InputField>();
        NoteInput = OrderWindows.FindChild("Other/NoteInputField").GetComponent<InputField>();

        AddressText = OrderWindows.FindChild("Other/Address/AddressInformation/AddressText").GetComponent<Text>();
        AddressEdit = OrderWindows.FindChild("Other/Address/AddressEditor").gameObject;
        AddressInformation = OrderWindows.FindChild("Other/Address/AddressInformation").gameObject;
    }

    /// <summary>
    /// 关闭订单窗口
    /// </summary>
    public void CloseOrderWindows()
    {
        //清理
        SceneImage.sprite = null;
        // Other expenses go back to "0" rather than empty so that CalculateTotal can still parse
        // the field. EditAddress switches back to the editor, so the next order must confirm an
        // address again before Sumbit accepts it.
        ClearList(ProductList);
        DeleteProductSwitch.isOn = false;
        OtherExpenses.text = "0";
        Total.text = string.Empty;
        NameInput.text = string.Empty;
        PhoneInput.text = string.Empty;
        AddressInput.text = string.Empty;
        NoteInput.text = string.Empty;
        CustomerName = CustomerPhone = CustomerAddress = string.Empty;
        OrderTotal = 0;
        EditAddress();

        // The order windows are hidden and the main window is shown, which reverses what
        // CreatOrder opened.
        OrderWindows.gameObject.SetActive(false);
        OrderUI.gameObject.SetActive(false);
        UIWindows.gameObject.SetActive(true);
    }

    /// <summary>
    /// 接收主页面网络地址
    /// </summary>
    /// <param name="URL"></param>
    public void SetNetInformation(string URL)
    {
        // The stored URL is passed to the QR validation view in Add_Address.
        NetAddressUrl = URL;
    }

    /// <summary>
    /// 清理ScrollRect，并且释放不用的资源
    /// </summary>
    /// <param name="List"></param>
    void ClearList(RectTransform List)
    {
        // Destroy only takes effect at the end of the frame, so childCount stays the same while
        // this loop runs and every child gets visited.
        for (int i = 0; i < List.childCount; i++)
        {
            Destroy(List.GetChild(i).gameObject);
        }
        // Detaching makes childCount zero at once. Code that runs later in the same frame, such as
        // CalculateTotal or the duplicate checks, then no longer sees the rows that are about to
        // be destroyed.
        List.DetachChildren();
        // This releases assets that nothing references once the destroyed rows are gone.
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// 其他费用输入框，结束编辑
    /// </summary>
    public void OtherExpensesEndEdit()
    {
        // A field that is empty or not a number (such as "." or "-") is set back to "0" because
        // CalculateTotal parses this text with double.Parse.
        double Other;
        // These styles match the default used by double.Parse, so any text accepted here, such as
        // "1,234.5", also parses in CalculateTotal.
        if (!double.TryParse(OtherExpenses.text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out Other))
        {
            OtherExpenses.text = "0";
        }
        CalculateTotal();
    }

    /// <summary>
    /// 其他费用输入
    /// </summary>
    public void OtherExpensesEdit()
    {
        // Input is cut to two decimal places. For "12.345" the dot is at 2, which is less than 6 -
        // 2 = 4, so the text becomes Substring(0, 5) = "12.34". "12.3" is left unchanged.
        if (OtherExpenses.text.Contains(".") && OtherExpenses.text.IndexOf(".") < OtherExpenses.text.Length - 2)
        {
            OtherExpenses.text = OtherExpenses.text.Substring(0, OtherExpenses.text.IndexOf(".") + 3);
        }
        // A single leading zero is dropped unless a dot follows it: "05" becomes "5", while "0.5"
        // stays as it is. "007" loses only one zero per edit event.
        if (OtherExpenses.text.Length > 1 && OtherExpenses.text.Substring(0, 1) == "0" && OtherExpenses.text.Substring(1, 1) != ".")
        {
            OtherExpenses.text = OtherExpenses.text.Remove(0, 1);
        }
    }

    /// <summary>
    /// 预览产品
    /// </summary>
    /// <param name="Btn"></param>
    void ShowProduct(Button Btn)
    {
        // The clicked image's parent is the product row, and the row's name is the product id, as
        // set when the row was created. Ids that are not in GlobalClass.Products do nothing.
        string ProductId = Btn.transform.parent.name;
        if (GlobalClass.Products.ContainsKey(ProductId))
        {
            ProductData data = GlobalClass.Products[ProductId];
            string Name = data.Name;
            string Size = data.Size;
            string Note = string.Empty;
            // Each part is added only when present. With Name "A1" and Size "60x60" the caption
            // reads "No.：A1        Size：60x60"; with no name it is just the size part.
            if (!string.IsNullOrEmpty(Name))
            {
                Note = "No.：" + Name + "        ";
            }
            if (!string.IsNullOrEmpty(Size))
            {
                Note = Note + "Size：" + Size;
            }
            string Path = "file://" + GlobalClass.EscapeURL(data.BigPath);

            uguiShowProduct.Show(Path, Note);
        }
    }

    /// <summary>
    /// 预览方案图片
    /// </summary>
    public void ShowSceneImage()
    {
        // This uses PlanPath and SceneNumber stored by SetOrderInformation; before that call both
        // are empty.
        uguiShowProduct.Show("file://" + GlobalClass.EscapeURL(PlanPath + "/SceneImage.jpg"), "No.：" + SceneNumber);
    }

    /// <summary>
    /// 接收方案存储信息，并初始化方案列表
    /// </summary>
    /// <param name="_PlanName"></param>
    /// <param name="_SceneNumber"></param>
    /// <param name="_PlanPath"></param>
    public void SetOrderInformation(string _PlanName, string _SceneNumber, string _PlanPath)
    {
        // The path is stored before the coroutine starts so that preview, paving view, saving to
        // the album and submission all use this same plan.
        PlanPath = _PlanPath;
        SceneNumber = _SceneNumber;

        StartCoroutine(CreatOrder(_PlanName, _PlanPath));
    }

    /// <summary>
    /// 生产铺贴产品列表
    /// </summary>
    /// <param name="planName"></param>
    /// <param name="planPath"></param>
    /// <returns></returns>
    IEnumerator CreatOrder(string planName, string planPath)
    {
        //等待
        UguiWaitingBox.Show("Information Acquisition...");
        // Yielding one frame lets the waiting box draw before the file loads begin.
        yield return null;
        //获取场景图片
        WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(planPath + "/SceneImage.jpg"));
        yield return LoadTexture;
        if (string.IsNullOrEmpty(LoadTexture.error))
        {
            // The image is scaled to a width of 200 with its aspect ratio kept. A 1920×1080 image
            // gives floor(1080 × 200 / 1920) = floor(112.5) = 112.
            int height = Mathf.FloorToInt(LoadTexture.texture.height * 200f / LoadTexture.texture.width);
            SceneImage.sprite = ImageTool.LoadSpritSelfZoomByPath(LoadTexture.texture, 200, height, true, true, false);
        }
        //清理产品列表
        ClearList(ProductList);
        //获取方案xml
        string xmlpath = planPath + "/paving.xml";
        WWW LoadXml = new WWW("file://" + GlobalClass.EscapeURL(xmlpath));
        yield return LoadXml;
        if (string.IsNullOrEmpty(LoadXml.error))//成功读取
        {
            //读取xml
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            xmldoc.LoadXml(LoadXml.text);
            // The XML must have a root named "note", and every child of that root must carry a
            // productnames attribute, or this code throws and the waiting box stays open.
            XmlNodeList pavnodes = xmldoc.SelectSingleNode("note").ChildNodes;
            ArrayList Products = new ArrayList();
            //获取铺贴产品
            foreach (XmlNode node in pavnodes)
            {
                // Ids are '$'-separated. Empty entries from trailing separators are skipped, and
                // duplicates keep their first position: "A$B$" followed by "B$C" yields A, B, C.
                string[] TempProducts = node.Attributes["productnames"].Value.Split('$');
                for (int i = 0; i < TempProducts.Length; i++)
                {
                    if (TempProducts[i] != string.Empty)
                    {
                        string ProductId = TempProducts[i];
                        if (!Products.Contains(ProductId))
                        {
                            Products.Add(ProductId);
                        }
                    }
                }
            }
            //生成产品
            for (int i = 0; i < Products.Count; i++)
            {
                string ProductId = Products[i].ToString();
                if (GlobalClass.Products.ContainsKey(ProductId))
                {
                    ProductData data = GlobalClass.Products[ProductId];
                    // Products whose ParentId equals GlobalClass.UserProductPid get no row, and
                    // neither do ids missing from GlobalClass.Products.
                    if (data.ParentId != GlobalClass.UserProductPid)
                    {
                        GameObject go = Instantiate(Resources.Load("Order/OrderProductBase")) as GameObject;
                        go.name = ProductId;
                        go.transform.SetParent(ProductList, false);
                        go.transform.FindChild("ProductText").GetComponent<Text>().text = "No.：" + data.Name + "\nSize：" + data.Size;
                        //加载图片
                        LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(data.MinPath));
                        // Each thumbnail load yields, so rows appear one at a time and their image
                        // is filled in once its file has loaded; a failed load leaves the prefab's
                        // image as it is.
                        yield return LoadTexture;
                        if (string.IsNullOrEmpty(LoadTexture.error))
                        {
                            go.transform.Find("ProductImage").GetComponent<Image>().sprite = ImageTool.LoadSpritSelfZoomByPath(LoadTexture.texture, 60, 60, true, true, false);
                        }
                        // After the request is disposed, the row's events are connected: price
                        // edits recompute the total, clicking the image previews it, and the
                        // delete button asks before removing the row.
                        LoadTexture.Dispose();
                        //加载价格改变事件
                        go.GetComponent<OrderProduct>().PriceChange += CalculateTotal;
                        //加载预览图片事件
                        go.transform.FindChild("ProductImage").GetComponent<ButtonClick>().ButtonOnClick += ShowProduct;
                        //加载删除事件
                        go.transform.FindChild("DeletePanel/DeleteBtn").GetComponent<ButtonClick>().ButtonOnClick += DeleteProduct;
                    }
                }
            }
            //计算价格
            CalculateTotal();
            //关闭等待框
            UguiWaitingBox.Close();
            //打开窗口
            OrderUI.gameObject.SetActive(true);
            // The windows open only after every row exists and the total has been computed.
            OrderWindows.gameObject.SetActive(true);
        }
        else
        {
            UguiWaitingBox.Close();
            // When paving.xml cannot be read, the order windows stay hidden and the main window
            // comes back once the message is dismissed.
            UguiMessageBox.Show("Message", LoadXml.error, UguiMessageButtonStyle.Ok, (UguiMessageButton MessageButton) =>
            {
                UIWindows.gameObject.SetActive(true);
            });
        }
    }

    /// <summary>
    /// 计算价格
    /// </summary>
    public void CalculateTotal()
    {
        // The total is the sum of price × quantity over every row plus other expenses. For
        // example, 12.5 × 2 + 3 × 1 with "4" in the field gives 32, shown as "32.00".
        double temptotal = 0;
        for (int i = 0; i < ProductList.childCount; i++)
        {
            double tempprice = ProductList.GetChild(i).GetComponent<OrderProduct>().Price;
            int tempsum = ProductList.GetChild(i).GetComponent<OrderProduct>().Sum;
            temptotal += tempprice * tempsum;
        }
        // This expects OtherExpenses to hold a number, with a dot as the decimal point whatever the
        // device's locale. The end-edit handler and CloseOrderWindows keep a number in it.
        temptotal += double.Parse(OtherExpenses.text, CultureInfo.InvariantCulture);
        // The displayed text is rounded to two decimals, while OrderTotal keeps the full double
        // and is formatted again when submitted.
        Total.text = temptotal.ToString("0.00");
        OrderTotal = temptotal;
    }

    /// <summary>
    /// 选择付运方式
    /// </summary>
    /// <param name="Tog"></param>
    public void ChangeWay(Toggle Tog)
    {
        // A toggle that is on becomes non-interactable, so it cannot be switched off by clicking
        // it again. Its GameObject name becomes the shipping value sent as "shipping".
        if (Tog.isOn)
        {
            Tog.interactable = false;
            Way = Tog.name;
        }
        else
        {
            Tog.interactable = true;
        }
    }

    /// <summary>
    /// 编辑产品是否产品能被删除
    /// </summary>
    /// <param name="Tog"></param>
    public void SwitchDeleteProduct(Toggle Tog)
    {
        // Only rows that are in the list at the time of the toggle are shown or hidden.
        if (Tog.isOn)
        {
            for (int i = 0; i < ProductList.childCount; i++)
            {
                ProductList.GetChild(i).FindChild("DeletePanel").gameObject.SetActive(true);
            }
        }
        else
        {
            for (int i = 0; i < ProductList.childCount; i++)
            {
                ProductList.GetChild(i).FindChild("DeletePanel").gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// 删除产品
    /// </summary>
    /// <param name="Btn"></param>
    void DeleteProduct(Button Btn)
    {
        // The row is removed only if Ok is chosen; Cancel leaves the list and total unchanged.
        UguiMessageBox.Show("Message", "Are you sure you want to delete the product from the list?", UguiMessageButtonStyle.OkAndCanel, (UguiMessageButton Ubtn) =>
        {
            if (Ubtn == UguiMessageButton.Ok)
            {
                // The delete button sits at Row/DeletePanel/DeleteBtn, so the row is two parents
                // above the button's transform. It is detached first because Destroy is deferred,
                // and CalculateTotal, which iterates the list's children, would otherwise still
                // count it.
                Btn.transform.parent.parent.parent = null;
                GameObject.Destroy(Btn.transform.parent.parent.gameObject);
                CalculateTotal();
            }
        });
    }

    /// <summary>
    /// 从客户列表选择客户
    /// </summary>
    public void SelectCustomer()
    {
        // The viewer's result is read as name, phone and address, in that order.
        CustomerViewer.Show((string[] Results) =>
        {
            SetAddress(Results[0], Results[1], Results[2]);
        });
    }

    /// <summary>
    /// 新增客户
    /// </summary>
    public void AddCustomer()
    {
        // Name, phone and address are checked in that order, and only the first empty field is
        // reported.
        if (NameInput.text != string.Empty)
        {
            if (PhoneInput.text != string.Empty)
            {
                if (AddressInput.text != string.Empty)
                {
                    //在客户列表新建地址
                    UguiMessageBox.Show("Message", "Do you add information to the customer list?", UguiMessageButtonStyle.OkAndCanel, (UguiMessageButton Ubtn) =>
                    {
                        // Both Ok and Cancel accept the typed address for this order; Ok also
                        // saves it to the server's customer list.
                        CustomerName = NameInput.text;
                        CustomerPhone = PhoneInput.text;
                        CustomerAddress = AddressInput.text;
                        AddressText.text = "Name：" + NameInput.text + "    Tel：" + PhoneInput.text + "\nAddress：" + AddressInput.text;
                        AddressEdit.SetActive(false);
                        AddressInformation.SetActive(true);

                        if (Ubtn == UguiMessageButton.Ok)
                        {
                            AddCustomer(CustomerName, CustomerPhone, CustomerAddress);
                        }
                    });
                }
                else
                {
                    UguiMessageBox.Show("Message", "Please enter your address.");
                }
            }
            else
            {
                UguiMessageBox.Show("Message", "Please enter a contact number.");
            }
        }
        else
        {
            UguiMessageBox.Show("Message", "Please enter your name.");
        }
    }

    /// <summary>
    /// 将地址写入数据库
    /// </summary>
    void AddCustomer(string cName, string cPhone, string cAddress)
    {
        // Action "addcustomer" is posted together with the logged-in user name and the three
        // customer fields.
        WWWForm form = new WWWForm();
        form.AddField("a", "addcustomer");
        form.AddField("username", UserDataHelper.User_Name);
        form.AddField("customername", cName);
        form.AddField("customerphone", cPhone);
        form.AddField("customeraddress", cAddress);
        WWW www = new WWW(GlobalClass.NetworkApi, form);
        UguiWaitingBox.Show("Add...", www, (WWW WWWResult) =>
        {
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(WWWResult.error))
            {
                // A reply such as "-1*reason" shows the reason text, "1" reports success, and
                // anything else shows a generic failure.
                string[] Result = WWWResult.text.Split('*');//返回信息的格式不是xml而不是简单字符串的组合应为*分割的字符串组合
                switch (Result[0])
                {
                    case "1"://成功添加
                        UguiMessageBox.Show("Message", "Customer Added Success");
                        break;
                    case "-1"://返回失败，带有解释语句
                        UguiMessageBox.Show("Message", Result[1]);
                        break;
                    default:
                        UguiMessageBox.Show("Message", "System failure, please try again");
                        break;
                }
            }
            else
            {
                // Ok re-sends the same three values as a new request with its own waiting box.
                UguiMessageBox.Show("Message", "Failed to add. Do you want to retry?", UguiMessageButtonStyle.OkAndCanel, (UguiMessageButton Ubtn) =>
                {
                    if (Ubtn == UguiMessageButton.Ok)
                    {
                        AddCustomer(cName, cPhone, cAddress);
                    }
                });
            }
        });
    }

    /// <summary>
    /// 编辑收货地址
    /// </summary>
    public void EditAddress()
    {
        // Clearing the fields and hiding the information panel means Sumbit refuses the order
        // until SetAddress or AddCustomer confirms an address again.
        CustomerName = string.Empty;
        CustomerPhone = string.Empty;
        CustomerAddress = string.Empty;

        AddressInformation.SetActive(false);
        AddressEdit.SetActive(true);
    }

    /// <summary>
    /// 确定收货地址，并且更改显示
    /// </summary>
    /// <param name="cName"></param>
    /// <param name="cPhone"></param>
    /// <param name="cAddress"></param>
    public void SetAddress(string cName, string cPhone, string cAddress)
    {
        // Callers include the customer list, the QR reader and CloseOrderWindows' reset path via
        // EditAddress, so this is the one place that shows a confirmed address.
        CustomerName = cName;
        CustomerPhone = cPhone;
        CustomerAddress = cAddress;
        AddressText.text = "Name：" + cName + "    Tel：" + cPhone + "\nAddress：" + cAddress;
        AddressEdit.SetActive(false);
        AddressInformation.SetActive(true);
    }

    /// <summary>
    /// 提交
    /// </summary>
    public void Sumbit()
    {
        // A visible information panel serves as the sign that an address has been confirmed.
        if (AddressInformation.activeSelf)
        {
            if (ProductList.childCount != 0)
            {
                // Only a total of exactly zero asks for confirmation; any other value, negative
                // included, submits directly.
                if (OrderTotal == 0)
                {
                    UguiMessageBox.Show("Message", "The total is 0. Are you sure you want to submit it?", UguiMessageButtonStyle.OkAndCanel, (UguiMessageButton Ubtn) =>
                    {
                        if(Ubtn== UguiMessageButton.Ok)
                        {
                            SumbitNetWork();
                        }
                    });
                }
                else
                {
                    SumbitNetWork();
                }
            }
            else
            {
                UguiMessageBox.Show("Message", "Please select at least one product");
            }
        }
        else
        {
            UguiMessageBox.Show("Message", "Please confirm receipt information");
        }
    }

    /// <summary>
    /// 提交网络请求
    /// </summary>
    void SumbitNetWork()
    {
        // Rows are encoded as id*price*quantity*note and joined with '$'. Two rows give
        // "P1*12.5*2*$P2*3*1*gift", where an empty note leaves a trailing '*'.
        string products = string.Empty;
        for (int i = 0; i < ProductList.childCount; i++)
        {
            OrderProduct op = ProductList.GetChild(i).GetComponent<OrderProduct>();
            // The invariant culture keeps the decimal point a dot whatever the device's locale.
            string tempprice = op.Price.ToString(CultureInfo.InvariantCulture);
            string tempsum = op.Sum.ToString();
            string tempnote = op.Note;
            string tempid = ProductList.GetChild(i).name;
            products = products + tempid + "*" + tempprice + "*" + tempsum + "*" + tempnote;
            if (i != ProductList.childCount - 1)
            {
                products += "$";
            }
        }
        // Both plan files are read when the order is submitted; if either is missing,
        // File.ReadAllBytes throws before any request is sent.
        byte[] imagebytes = File.ReadAllBytes(PlanPath + "/SceneImage.jpg");
        byte[] xmlbytes = File.ReadAllBytes(PlanPath + "/paving.xml");
        WWWForm form = new WWWForm();
        form.AddField("a", "orderadd");
        form.AddBinaryData("post", imagebytes);
        form.AddBinaryData("paving", xmlbytes, "paving.xml");
        form.AddField("pro", products);
        form.AddField("shipping", Way);
        form.AddField("other", OtherExpenses.text);
        form.AddField("remaks", NoteInput.text);
        form.AddField("sname", CustomerName);
        form.AddField("saddress", CustomerAddress);
        form.AddField("stel", CustomerPhone);
        // OrderTotal is sent with two decimals and a dot separator, for example "32.00".
        form.AddField("total", OrderTotal.ToString("0.00", CultureInfo.InvariantCulture));
        form.AddField("username", UserDataHelper.User_Name);

        WWW www = new WWW(GlobalClass.NetworkApi, form);
        UguiWaitingBox.Show("Submit...", www, (WWW WWWResult) =>
        {
            UguiWaitingBox.Close(); 
            if (string.IsNullOrEmpty(WWWResult.error))
            {
                string[] Result = WWWResult.text.Split('*');//返回信息的格式不是xml而不是简单字符串的组合应为*分割的字符串组合
                // On "1" the second field is the new order number, and the window is closed, which
                // resets all order state. On "-1" the form stays open with the server's message.
                switch (Result[0])
                {
                    case "1"://成功添加
                        UguiMessageBox.Show("Message", "Order submission success\nNo.：" + Result[1]);
                        CloseOrderWindows();
                        break;
                    case "-1"://返回失败，带有解释语句
                        UguiMessageBox.Show("Message", Result[1]);
                        break;
                    default:
                        UguiMessageBox.Show("Message", "System failure");
                        break;
                }
            }
            else
            {
                UguiMessageBox.Show("Message", "Network connection error, please try again");
            }
        });
    }

    /// <summary>
    /// 二维码添加产品
    /// </summary>
    public void QRAddProduct()
    {
        QRViewer.Show((string Result) =>
        {
            // Only scans containing GlobalClass.NetworkUrl are acted on; others are ignored with
            // no message.
            if (Result.Contains(GlobalClass.NetworkUrl))
            {
                string Id = GlobalClass.GetUrlParameter(Result, "id");
                if (Id != string.Empty)
                {
                    // An id that is already in the list is reported, and return leaves only this
                    // callback, so no row is added.
                    for (int i = 0; i < ProductList.childCount; i++)
                    {
                        if (Id == ProductList.GetChild(i).name)
                        {
                            UguiMessageBox.Show("Message", "The product is already on the list.");
                            return;
                        }
                    }
                    ArrayList SelectProducts = new ArrayList();
                    SelectProducts.Add(Id);
                    StartCoroutine(CreatProduct(SelectProducts));
                }
            }
        });
    }

    /// <summary>
    /// 显示添加产品
    /// </summary>
    public void ShowAddProduct()
    {
        // Only the keys matter here: the values are null and carry the ids already in the list to
        // the viewer.
        Hashtable StoreProducts = new Hashtable();
        //将当前已有的产品存入hastable
        for (int i = 0; i < ProductList.childCount; i++)
        {
            StoreProducts.Add(ProductList.GetChild(i).name, null);
        }

        // The viewer receives the ids already present and hands its selection to AddProductInList.
        ProductViewer.Show(StoreProducts, AddProductInList);
    }

    /// <summary>
    /// 接收方案中新增的产品
    /// </summary>
    /// <param name="SelectProducts"></param>
    public void AddProductInList(ArrayList SelectProducts)
    {
        StartCoroutine(CreatProduct(SelectProducts));
    }

    /// <summary>
    /// 生成产品列表
    /// </summary>
    /// <param name="SelectProducts"></param>
    /// <returns></returns>
    IEnumerator CreatProduct(ArrayList SelectProducts)
    {
        UguiWaitingBox.Show("Add...");
        yield return null;

        // The same filters as CreatOrder apply: unknown ids and products with ParentId equal to
        // GlobalClass.UserProductPid are skipped.
        for (int i = 0; i < SelectProducts.Count; i++)
        {
            string ProductId = SelectProducts[i].ToString();
            if (GlobalClass.Products.ContainsKey(ProductId))
            {
                ProductData data = GlobalClass.Products[ProductId];
                if (data.ParentId != GlobalClass.UserProductPid)
                {
                    GameObject go = Instantiate(Resources.Load("Order/OrderProductBase")) as GameObject;
                    go.name = ProductId;
                    go.transform.SetParent(ProductList, false);
                    go.transform.FindChild("ProductText").GetComponent<Text>().text = "No：" + data.Name + "\nSize：" + data.Size;

                    //加载图片
                    WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(data.MinPath));
                    yield return LoadTexture;
                    if (string.IsNullOrEmpty(LoadTexture.error))
                    {
                        go.transform.Find("ProductImage").GetComponent<Image>().sprite = ImageTool.LoadSpritSelfZoomByPath(LoadTexture.texture, 60, 60, true, true, false);
                    }
                    LoadTexture.Dispose();
                    //加载价格改变事件
                    go.GetComponent<OrderProduct>().PriceChange += CalculateTotal;
                    //加载预览图片事件
                    go.transform.FindChild("ProductImage").GetComponent<ButtonClick>().ButtonOnClick += ShowProduct;
                    //加载删除事件
                    go.transform.FindChild("DeletePanel/DeleteBtn").GetComponent<ButtonClick>().ButtonOnClick += DeleteProduct;
                }

            }
        }

        // Once the waiting box closes, the scroll view is set to normalized position 0, its
        // bottom, so the rows just appended are visible.
        UguiWaitingBox.Close();
        //滚动条置底
        ProductScrollRect.verticalNormalizedPosition = 0;
    }

    /// <summary>
    /// 查看铺贴
    /// </summary>
    public void ShowPaving()
    {
        // The paving view is loaded from the plan folder stored by SetOrderInformation.
        PavingInit.LoadPaving(PlanPath);
    }

    /// <summary>
    /// 保存到相册
    /// </summary>
    public void SaveToPicture()
    {
        // The album name is the plan folder's last path segment plus "SceneImage"; a PlanPath
        // ending in "/Plan7" gives "Plan7SceneImage".
        string Name = PlanPath.Split('/')[PlanPath.Split('/').Length - 1] + "SceneImage";
        if (ImageViewer.SaveImage(PlanPath + "/SceneImage.jpg", Name))
        {
            UguiNoticeBox.Show("The picture has been saved in the album.");
        }
    }

    /// <summary>
    /// 二维码读取客户
    /// </summary>
    public void Add_Address()
    {
        QRCodeValidationView.Show(NetAddressUrl, (string Result) =>
        {
            // The validated QR result is parsed as XML with external resolution turned off. A
            // note/xml node with name, tel, address and rem attributes is expected, and a missing
            // node or attribute throws.
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            xmldoc.LoadXml(Result);
            XmlNode node = xmldoc.SelectSingleNode("note/xml");

            SetAddress(node.Attributes["name"].Value, node.Attributes["tel"].Value, node.Attributes["address"].Value);
            // The scanned rem value replaces whatever note was typed before.
            NoteInput.text = node.Attributes["rem"].Value;
        });
    }
}
