/*
 * Drives an order form built from a saved plan folder: SetOrderInformation starts a coroutine that
 * shows the plan's SceneImage.jpg as a thumbnail and reads paving.xml to build one row per
 * distinct known product, then shows the order window. Each row's price changes, deletions and
 * added rows feed CalculateTotal, which keeps Total and OrderTotal in step with the rows and the
 * other-expenses field. The recipient comes from typed fields, a saved customer or a scanned XML
 * payload. A confirmed recipient is required before Sumbit posts the rows, both plan files and the
 * form values to GlobalClass.NetworkApi. A successful submission calls CloseOrderWindows, which
 * clears the form and returns to the plan window.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

public class ManageOrderController : MonoBehaviour
{
    /// <summary>
    /// Holds the first instance that wakes; Awake leaves it unchanged when a later instance wakes.
    /// </summary>
    public static ManageOrderController Init;
    public RectTransform PlanWindows;
    public RectTransform OrderWindows;
    /// <summary>
    /// Address handed to QRCodeValidationView in Add_Address; it is set from outside through
    /// SetNetInformation.
    /// </summary>
    public string NetAddressUrl;
    /// <summary>
    /// Set by SetOrderInformation; SceneImage.jpg and paving.xml are read from this folder for
    /// display, saving and submission.
    /// </summary>
    private string PlanPath = string.Empty;                     //方案位置
    private string SceneNumber = string.Empty;                  //场景编码
    private Image SceneImage;                                   //订单缩略图
    private RectTransform ProductList;                          //订单产品列表
    private ScrollRect ProductScrollRect;
    private Toggle DeleteProductSwitch;                         //订单删除开关
    private InputField OtherExpenses;                           //其他费用
    private Text Total;                                         //合计
    private InputField NameInput;                               //收件人
    private InputField PhoneInput;                              //电话
    private InputField AddressInput;                            //地址
    private InputField NoteInput;                               //备注
    private Text AddressText;                                   //地址状态文本
    private GameObject AddressEdit;                             //地址编辑
    private GameObject AddressInformation;                      //地址信息
    /// <summary>
    /// These three recipient values are what SumbitNetWork sends; SetAddress and the AddCustomer
    /// dialog fill them, and EditAddress clears them.
    /// </summary>
    public string CustomerName;                                 //地址客户名
    public string CustomerPhone;                                //地址客户电话
    public string CustomerAddress;                              //地址客户地址
    /// <summary>
    /// Written by CalculateTotal and zeroed by CloseOrderWindows; Sumbit asks for confirmation when
    /// it is 0, and SumbitNetWork posts it with two decimals.
    /// </summary>
    public double OrderTotal;                                   //订单合计
    /// <summary>
    /// Name of the last shipping toggle switched on through ChangeWay, posted as the shipping
    /// field; it stays "0" until one is switched on.
    /// </summary>
    public string Way="0";                                      //运送方式
    void Awake()
    {
        if (Init == null)
        {
            Init = this;
        }
    }
    /// <summary>
    /// Every lookup is a path under OrderWindows, so renaming a child in that hierarchy breaks the
    /// GetComponent call here. All other methods rely on these references having been set first.
    /// </summary>
    void Start()
    {
        //获取界面组件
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
    /// 关闭订单界面
    /// </summary>
    public void CloseOrderWindows()
    {
        SceneImage.sprite = null;
        ClearList(ProductList);
        DeleteProductSwitch.isOn = false;
        // Resetting to "0" keeps the field parseable for CalculateTotal. EditAddress then clears
        // the customer fields and shows the editor, so Sumbit refuses until a recipient is
        // confirmed again.
        OtherExpenses.text = "0";
        Total.text = string.Empty;
        NameInput.text = string.Empty;
        PhoneInput.text = string.Empty;
        AddressInput.text = string.Empty;
        NoteInput.text = string.Empty;
        CustomerName = CustomerPhone = CustomerAddress = string.Empty;
        OrderTotal = 0;
        EditAddress();
        OrderWindows.gameObject.SetActive(false);
        PlanWindows.gameObject.SetActive(true);
    }
    /// <summary>
    /// 保存地址网络API
    /// </summary>
    public void SetNetInformation(string URL)
    {
        NetAddressUrl = URL;
    }
    /// <summary>
    /// 清空列表
    /// </summary>
    /// <param name="List"></param>
    private void ClearList(RectTransform List)
    {
        // Destroy only takes effect at the end of the frame, so childCount stays fixed while this
        // loop runs and every child is reached.
        for (int i = 0; i < List.childCount; i++)
        {
            GameObject.Destroy(List.GetChild(i).gameObject);
        }
        // DetachChildren empties List at once, so code later in the same frame, such as
        // CalculateTotal or the rows CreatOrder adds, does not see rows still waiting to be
        // destroyed.
        List.DetachChildren();
        Resources.UnloadUnusedAssets();
    }
    /// <summary>
    /// 其他费用输入框结束编辑时响应
    /// </summary>
    public void OtherExpensesEndEdit()
    {
        // A field that is empty or not a number (such as "." or "-") is reset to "0" because
        // CalculateTotal parses this text with double.Parse, which throws on it.
        double Other;
        if (!double.TryParse(OtherExpenses.text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out Other))
        {
            OtherExpenses.text = "0";
        }
        CalculateTotal();
    }
    /// <summary>
    /// 其他费用输入框编辑时响应
    /// </summary>
    public void OtherExpensesEdit()
    {
        // Cuts the text to two digits after the first dot: "12.345" has its dot at index 2, which
        // is below 6 - 2 = 4, so it becomes the first 2 + 3 = 5 characters, "12.34".
        if (OtherExpenses.text.Contains(".") && OtherExpenses.text.IndexOf(".") < (OtherExpenses.text.Length - 2))
        {
            OtherExpenses.text = OtherExpenses.text.Substring(0, OtherExpenses.text.IndexOf(".") + 3);
        }
        // Drops one leading zero unless a dot follows it: "05" becomes "5", while "0.5" stays;
        // each edit removes at most one zero.
        if (OtherExpenses.text.Length > 1 && OtherExpenses.text.Substring(0, 1) == "0" && OtherExpenses.text.Substring(1, 1) != ".")
        {
            OtherExpenses.text = OtherExpenses.text.Remove(0, 1);
        }
    }
    #region 产品图像
    /// <summary>
    /// 显示订单产品详细信息
    /// </summary>
    /// <param name="Btn"></param>
    private void ShowProduct(Button Btn)
    {
        // The clicked image button sits directly under its row, and rows are named after their
        // product ID, so the parent's name is the lookup key.
        string Id = Btn.transform.parent.name;
        if (GlobalClass.Products.ContainsKey(Id))
        {
            ProductData Data = GlobalClass.Products[Id];
            string Name = Data.Name;
            string Size = Data.Size;
            string text = string.Empty;
            // The number and size parts are each added only when present; with both empty the
            // caption is empty.
            if (!string.IsNullOrEmpty(Name))
            {
                text = "No.：" + Name + "        ";
            }
            if (!string.IsNullOrEmpty(Size))
            {
                text += "Size：" + Size;
            }
            string Path = "file://" + GlobalClass.EscapeURL(Data.BigPath);
            uguiShowProduct.Show(Path, text);
        }
    }
    /// <summary>
    /// 显示方案效果图
    /// </summary>
    public void ShowSceneImage()
    {
        // Uses the folder and scene number stored by the last SetOrderInformation call.
        uguiShowProduct.Show("file://" + GlobalClass.EscapeURL(PlanPath + "/SceneImage.jpg"), "No.：" + SceneNumber);
    }
    #endregion
    /// <summary>
    /// 设置订单信息
    /// </summary>
    public void SetOrderInformation(string _PlanName, string _SceneNumber, string _PlanPath)
    {
        // Stores the plan folder and scene number for ShowSceneImage, SaveToPicture and
        // SumbitNetWork, then builds the order asynchronously. The order window appears only when
        // CreatOrder succeeds.
        PlanPath = _PlanPath;
        SceneNumber = _SceneNumber;
        StartCoroutine(CreatOrder(_PlanName, _PlanPath));
    }
    /// <summary>
    /// 创建订单
    /// </summary>
    /// <param name="planName"></param>
    /// <param name="planPath"></param>
    /// <returns></returns>
    private IEnumerator CreatOrder(string planName, string planPath)
    {
        UguiWaitingBox.Show("Loading...");
        // Waits one frame so the waiting box can draw before the loads begin.
        yield return null;
        //效果图
        WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(planPath + "/SceneImage.jpg"));
        yield return LoadTexture;
        if (string.IsNullOrEmpty(LoadTexture.error))
        {
            // Scales the thumbnail to 200 wide and keeps the aspect ratio: an 800x600 image gives
            // floor(600 * 200 / 800) = 150. A failed load leaves SceneImage unchanged.
            int height = Mathf.FloorToInt(LoadTexture.texture.height * 200f / LoadTexture.texture.width);
            SceneImage.sprite = ImageTool.LoadSpritSelfZoomByPath(LoadTexture.texture, 200, height);
        }
        //订单清单
        ClearList(ProductList);
        string xmlpath = planPath + "/paving.xml";
        //方案数据
        WWW LoadXml = new WWW("file://" + GlobalClass.EscapeURL(xmlpath));
        yield return LoadXml;
        if (string.IsNullOrEmpty(LoadXml.error))
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(LoadXml.text);
            // paving.xml needs a root named note whose children each carry a productnames
            // attribute; a missing root or attribute throws here and ends the coroutine before the
            // order window is shown.
            XmlNodeList pavnodes = xmldoc.SelectSingleNode("note").ChildNodes;
            ArrayList Products = new ArrayList();
            foreach (XmlNode node in pavnodes)
            {
                // IDs are separated by '$'; empty pieces are skipped, and the ArrayList keeps
                // first-seen order without duplicates: "A$B$" then "B$C" gives A, B, C.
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
            for (int i = 0; i < Products.Count; i++)
            {
                string ProductId = Products[i].ToString();
                // IDs missing from GlobalClass.Products and products whose ParentId equals
                // GlobalClass.UserProductPid get no row.
                if (GlobalClass.Products.ContainsKey(ProductId))
                {
                    ProductData data = GlobalClass.Products[ProductId];
                    if (data.ParentId != GlobalClass.UserProductPid)
                    {
                        GameObject go = Instantiate(Resources.Load("Order/OrderProductBase")) as GameObject;
                        // The row name carries the product ID, which ShowProduct, QRAddProduct,
                        // ShowAddProduct and SumbitNetWork read back.
                        go.name = ProductId;
                        go.transform.SetParent(ProductList, false);
                        //产品编号
                        go.transform.FindChild("ProductText").GetComponent<Text>().text = "No.：" + data.Name + "\nSize：" + data.Size;
                        //产品缩略图
                        LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(data.MinPath));
                        // Each thumbnail load is awaited in turn, so rows fill in one by one; a
                        // failed load leaves that row without an image.
                        yield return LoadTexture;
                        if (string.IsNullOrEmpty(LoadTexture.error))
                        {
                            go.transform.Find("ProductImage").GetComponent<Image>().sprite = ImageTool.LoadSpritSelfZoomByPath(LoadTexture.texture, 60, 60);
                        }
                        // After the thumbnail the row is wired up: its price changes rerun
                        // CalculateTotal, and its image and delete buttons call ShowProduct and
                        // DeleteProduct with the clicked button.
                        LoadTexture.Dispose();
                        //价格更改事件
                        go.GetComponent<OrderProduct>().PriceChange += CalculateTotal;
                        //预览图按钮响应
                        go.transform.FindChild("ProductImage").GetComponent<ButtonClick>().ButtonOnClick += ShowProduct;
                        //删除按钮响应
                        go.transform.FindChild("DeletePanel/DeleteBtn").GetComponent<ButtonClick>().ButtonOnClick += DeleteProduct;
                    }
                }
            }
            // Totals the new rows before the window is shown, so Total and OrderTotal are set even
            // if no price ever changes.
            CalculateTotal();
            UguiWaitingBox.Close();
            OrderWindows.gameObject.SetActive(true);
        }
        else
        {
            UguiWaitingBox.Close();
            // When paving.xml fails to load, the order window stays hidden and the plan window
            // returns once the message is dismissed.
            UguiMessageBox.Show("Message", LoadXml.error, UguiMessageButtonStyle.Ok, (UguiMessageButton MessageButton) =>
            {
                PlanWindows.gameObject.SetActive(true);
            });
        }
    }
    /// <summary>
    /// 计算合计
    /// </summary>
    public void CalculateTotal()
    {
        double total = 0;
        // Adds Price * Sum for each row: rows at 10.5 x 2 and 3 x 1 with other expenses "4" give
        // 21 + 3 + 4 = 28, shown as "28.00".
        for (int i = 0; i < ProductList.childCount; i++)
        {
            double Price = ProductList.GetChild(i).GetComponent<OrderProduct>().Price;
            int Sum = ProductList.GetChild(i).GetComponent<OrderProduct>().Sum;
            total += Price * Sum;
        }
        // double.Parse throws on empty or non-numeric text; the decimal point is a dot whatever the
        // device's locale. OtherExpensesEndEdit and CloseOrderWindows keep a number in the field.
        total += double.Parse(OtherExpenses.text, CultureInfo.InvariantCulture);
        Total.text = total.ToString("0.00");
        // OrderTotal keeps full precision, while Total shows two decimals.
        OrderTotal = total;
    }
    /// <summary>
    /// 修改运送方式
    /// </summary>
    /// <param name="Tog"></param>
    public void ChangeWay(Toggle Tog)
    {
        // The toggle just switched on is locked so it cannot be clicked off again, and Way takes
        // its GameObject name; a toggle switched off becomes clickable again.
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
    /// 删除模式切换
    /// </summary>
    /// <param name="Tog"></param>
    public void SwitchDeleteProduct(Toggle Tog)
    {
        // Shows or hides each current row's DeletePanel, which holds the delete button that
        // DeleteProduct listens to.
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
    private void DeleteProduct(Button Btn)
    {
        // The row is removed only after the user confirms with Ok; Cancel leaves the list
        // unchanged.
        UguiMessageBox.Show("Message", "Are you sure you want to delete this product from the list?", UguiMessageButtonStyle.OkAndCanel, (UguiMessageButton Ubtn) =>
        {
            if (Ubtn == UguiMessageButton.Ok)
            {
                // The button sits in DeletePanel inside the row, so parent.parent is the row.
                // Unparenting it first drops it from ProductList at once, so the CalculateTotal
                // below no longer counts it while Destroy waits until the frame ends.
                Btn.transform.parent.parent.parent = null;
                GameObject.Destroy(Btn.transform.parent.parent.gameObject);
                CalculateTotal();
            }
        });
    }
    #region 收货信息
    /// <summary>
    /// 选择常用地址
    /// </summary>
    public void SelectCustomer()
    {
        CustomerViewer.Show((string[] Results) =>
        {
            // Results holds name, phone and address in that order, and picking an entry confirms
            // the recipient through SetAddress.
            SetAddress(Results[0], Results[1], Results[2]);
        });
    }
    /// <summary>
    /// 添加客户
    /// </summary>
    public void AddCustomer()
    {
        // Checks name, phone and address in that order and reports only the first empty one.
        if (NameInput.text != string.Empty)
        {
            if (PhoneInput.text != string.Empty)
            {
                if (AddressInput.text != string.Empty)
                {
                    UguiMessageBox.Show("Message", "Do you want to add information to the customer list?", UguiMessageButtonStyle.OkAndCanel, (UguiMessageButton Ubtn) =>
                    {
                        // Both Ok and Cancel confirm the typed recipient for this order; only Ok
                        // also saves it to the server's customer list.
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
                    UguiMessageBox.Show("Message", "Please input the address");
                }
            }
            else
            {
                UguiMessageBox.Show("Message", "Please input a telphone number");
            }
        }
        else
        {
            UguiMessageBox.Show("Message", "Please input name");
        }
    }
    /// <summary>
    /// 添加客户网络请求
    /// </summary>
    /// <param name="cName"></param>
    /// <param name="cPhone"></param>
    /// <param name="cAddress"></param>
    private void AddCustomer(string cName, string cPhone, string cAddress)
    {
        //上传数据
        WWWForm form = new WWWForm();
        // Posts the addcustomer action together with the current user's name and the three
        // customer values.
        form.AddField("a", "addcustomer");
        form.AddField("username", UserDataHelper.User_Name);
        form.AddField("customername", cName);
        form.AddField("customerphone", cPhone);
        form.AddField("customeraddress", cAddress);
        //请求
        WWW w = new WWW(GlobalClass.NetworkApi, form);
        UguiWaitingBox.Show("Add...", w, (WWW WWWResult) =>
        {
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(WWWResult.error))
            {
                // The reply is split on '*': "1" means success, "-1" means the next piece is a
                // message to show, and anything else is reported as a system failure.
                string[] ResultArr = WWWResult.text.Split('*');
                switch (ResultArr[0])
                {
                    case "1":
                        UguiMessageBox.Show("Message", "Customer add success");
                        break;
                    case "-1":
                        UguiMessageBox.Show("Message", ResultArr[1]);
                        break;
                    default:
                        UguiMessageBox.Show("Message", "System failure");
                        break;
                }
            }
            else
            {
                // A transport error offers a retry that posts the same values again through this
                // same path, so the question can repeat.
                UguiMessageBox.Show("Message", "Add failed, do you want to try again?", UguiMessageButtonStyle.OkAndCanel, (UguiMessageButton Ubtn) =>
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
    /// 编辑收件人信息
    /// </summary>
    public void EditAddress()
    {
        // Clearing the fields and showing the editor makes Sumbit refuse until a recipient is
        // confirmed again.
        CustomerName = string.Empty;
        CustomerPhone = string.Empty;
        CustomerAddress = string.Empty;
        AddressInformation.SetActive(false);
        AddressEdit.SetActive(true);
    }
    /// <summary>
    /// Confirms a recipient: stores the three values for submission, shows them in AddressText and
    /// swaps the editor for the information panel.
    /// </summary>
    public void SetAddress(string cName, string cPhone, string cAddress)
    {
        CustomerName = cName;
        CustomerPhone = cPhone;
        CustomerAddress = cAddress;
        AddressText.text = "Name：" + cName + "    Tel：" + cPhone + "\nAddress：" + cAddress;
        AddressEdit.SetActive(false);
        AddressInformation.SetActive(true);
    }
    #endregion
    /// <summary>
    /// 订单提交
    /// </summary>
    public void Sumbit()
    {
        // An active AddressInformation panel signals a confirmed recipient. At least one row is
        // then required, and a total of exactly 0 needs an extra confirmation.
        if (AddressInformation.activeSelf)
        {
            if (ProductList.childCount != 0)
            {
                if (OrderTotal != 0)
                {
                    SumbitNetWork();
                }
                else
                {
                    UguiMessageBox.Show("Message", "The total is 0. Are you sure you want to submit it?", UguiMessageButtonStyle.OkAndCanel, (UguiMessageButton Ubtn) =>
                    {
                        if (Ubtn == UguiMessageButton.Ok)
                        {
                            SumbitNetWork();
                        }
                    });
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
    private void SumbitNetWork()
    {
        //获取产品数据
        string products = string.Empty;
        // Builds "id*price*sum*note" for each row, joined by '$' with none after the last, e.g.
        // "P1*10.5*2*red$P2*3*1*" when the second row has no note. Prices use the invariant
        // culture, so the decimal point is a dot.
        for (int i = 0; i < ProductList.childCount; i++)
        {
            OrderProduct Product = ProductList.GetChild(i).GetComponent<OrderProduct>();
            //价格
            string _Price = Product.Price.ToString(CultureInfo.InvariantCulture);
            //数量
            string _Sum = Product.Sum.ToString();
            //备注
            string _Note = Product.Note;
            //产品ID
            string _ProId = ProductList.GetChild(i).name;
            products += _ProId + "*" + _Price + "*" + _Sum + "*" + _Note;
            if (i != (ProductList.childCount - 1))
            {
                products += "$";
            }
        }
        //上传数据
        byte[] Image = System.IO.File.ReadAllBytes(PlanPath + "/SceneImage.jpg");
        // Both plan files are read synchronously from PlanPath; File.ReadAllBytes throws if either
        // is missing, and then no request is sent.
        byte[] BinaryPaving = System.IO.File.ReadAllBytes(PlanPath + "/paving.xml");
        WWWForm form = new WWWForm();
        form.AddField("a", "orderadd");
        // The scene image goes up as the post field and paving.xml under its own file name;
        // everything else is sent as text fields.
        form.AddBinaryData("post", Image);
        form.AddBinaryData("paving", BinaryPaving, "paving.xml");
        form.AddField("pro", products);
        form.AddField("shipping", Way);
        form.AddField("other", OtherExpenses.text);
        form.AddField("remaks", NoteInput.text);
        form.AddField("sname", CustomerName);
        form.AddField("saddress", CustomerAddress);
        form.AddField("stel", CustomerPhone);
        // The total is sent with two decimals and a dot; other is sent as typed, which
        // OtherExpensesEdit limits to two decimals.
        form.AddField("total", OrderTotal.ToString("0.00", CultureInfo.InvariantCulture));
        form.AddField("username", UserDataHelper.User_Name);
        Debug.Log("post:" + Image.Length + "\npro:" + products + "\nshipping:" + Way + "\nother:" + OtherExpenses.text + "\nremaks:" + NoteInput.text + "\nsname:" + CustomerName + "\nsaddress:" + CustomerAddress + "\nstel:" + CustomerPhone + "\ntotal:" + OrderTotal.ToString() + "\nusername:" + UserDataHelper.User_Name);
        //Request
        WWW w = new WWW(GlobalClass.NetworkApi, form);
        UguiWaitingBox.Show("Submit...", w, (WWW WWWResult) =>
        {
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(WWWResult.error))
            {
                // Same reply format as the customer request; on "1" the second piece is the new
                // order number, and the form is reset for the next order.
                string[] ResultArr = WWWResult.text.Split('*');
                switch (ResultArr[0])
                {
                    case "1":
                        UguiMessageBox.Show("Message", "Order submission success\nNo.：" + ResultArr[1]);
                        CloseOrderWindows();
                        break;
                    case "-1":
                        UguiMessageBox.Show("Message", ResultArr[1]);
                        break;
                    default:
                        UguiMessageBox.Show("Message", "System failure");
                        break;
                }
            }
            else
            {
                Debug.Log(WWWResult.error);
                UguiMessageBox.Show("Message", "Network connection error, please try again");
            }
        });
    }
    #region 添加订单产品
    /// <summary>
    /// 扫码添加订单产品
    /// </summary>
    public void QRAddProduct()
    {
        QRViewer.Show((string Result) =>
        {
            // Only codes containing GlobalClass.NetworkUrl are used, with the product ID taken
            // from their id parameter; any other code is ignored without a message.
            if (Result.Contains(GlobalClass.NetworkUrl))
            {
                string ProductId = GlobalClass.GetUrlParameter(Result, "id");
                if (ProductId != string.Empty)
                {
                    // Rejects an ID that already has a row, then builds a single row through
                    // CreatProduct.
                    for (int i = 0; i < ProductList.childCount; i++)
                    {
                        if (ProductId == ProductList.GetChild(i).name)
                        {
                            UguiMessageBox.Show("Message", "The product is already on the list.");
                            return;
                        }
                    }
                    ArrayList TempArr = new ArrayList();
                    TempArr.Add(ProductId);
                    StartCoroutine(CreatProduct(TempArr));
                }
            }
        });
    }
    /// <summary>
    /// 显示添加订单产品选择界面
    /// </summary>
    public void ShowAddProduct()
    {
        // Leaves delete mode first. The names of current rows go to ProductViewer as Hashtable
        // keys, and Hashtable.Add throws if two rows share a name.
        DeleteProductSwitch.isOn = false;
        Hashtable OldProducts = new Hashtable();
        for (int i = 0; i < ProductList.childCount; i++)
        {
            OldProducts.Add(ProductList.GetChild(i).name, null);
        }
        ProductViewer.Show(OldProducts, AddProductInList);
    }
    /// <summary>
    /// 添加产品事件
    /// </summary>
    /// <param name="SelectProducts"></param>
    private void AddProductInList(ArrayList SelectProducts)
    {
        StartCoroutine(CreatProduct(SelectProducts));
    }
    /// <summary>
    /// 创建订单内产品
    /// </summary>
    private IEnumerator CreatProduct(ArrayList SelectProducts)
    {
        UguiWaitingBox.Show("Add...");
        // Builds rows the same way CreatOrder does: unknown IDs and user products are skipped, and
        // thumbnails load one at a time.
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
                    go.transform.FindChild("ProductText").GetComponent<Text>().text = "No.：" + data.Name + "\nSize：" + data.Size;
                    WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(data.MinPath));
                    yield return LoadTexture;
                    if (string.IsNullOrEmpty(LoadTexture.error))
                    {
                        go.transform.Find("ProductImage").GetComponent<Image>().sprite = ImageTool.LoadSpritSelfZoomByPath(LoadTexture.texture, 60, 60);
                    }
                    LoadTexture.Dispose();
                    go.GetComponent<OrderProduct>().PriceChange += CalculateTotal;
                    //预览图按钮响应
                    go.transform.FindChild("ProductImage").GetComponent<ButtonClick>().ButtonOnClick += ShowProduct;
                    //删除按钮响应
                    go.transform.FindChild("DeletePanel/DeleteBtn").GetComponent<ButtonClick>().ButtonOnClick += DeleteProduct;
                }
            }
        }
        UguiWaitingBox.Close();
        // Scrolls to the bottom, where the new rows were appended.
        ProductScrollRect.verticalNormalizedPosition = 0;
    }
    #endregion
    /// <summary>
    /// 保存效果图功能
    /// </summary>
    public void SaveToPicture()
    {
        // The title is the last folder name of PlanPath plus "SceneImage": ".../plans/Plan01"
        // gives "Plan01SceneImage".
        string title = PlanPath.Split('/')[PlanPath.Split('/').Length - 1] + "SceneImage";
        if (ImageViewer.SaveImage(PlanPath + "/SceneImage.jpg", title))
        {
            // The notice appears only when ImageViewer.SaveImage returns true.
            UguiNoticeBox.Show("The picture has been saved in the album.");
        }
    }
    /// <summary>
    /// 取得收货地址
    /// </summary>
    public void Add_Address()
    {
        // Scans with the address stored by SetNetInformation; the result is expected to be XML
        // with a note/xml element.
        QRCodeValidationView.Show(NetAddressUrl,(string Result)=> 
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, loading does not fetch any external resource the scanned text
            // refers to.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(Result);
            // The name, tel and address attributes confirm the recipient through SetAddress, and
            // rem fills the order note. A missing name, tel or address attribute throws before
            // SetAddress runs.
            XmlNode node = xmlDoc.SelectSingleNode("note/xml");
            //姓名 电话 地址 备注
            SetAddress(node.Attributes["name"].Value, node.Attributes["tel"].Value, node.Attributes["address"].Value);
            NoteInput.text = node.Attributes["rem"].Value;
        });
    }
}
