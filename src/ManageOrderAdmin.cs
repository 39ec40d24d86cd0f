/*
 * Drives an admin order screen: it fetches a filtered order list from the network API, parses the
 * XML reply into OrderData objects and hands them to the OrderPage. GetOrder, UpdateDate and
 * Select all end in the same list request, which carries the current State code and the search
 * field's text. Opening an item swaps to a detail panel. Its header comes from the ManageOrderBase
 * on the clicked item, and its product rows and extra fees come from a second request that a
 * coroutine builds. Start must run first because it caches the detail panel's labels, and
 * CloseInformation empties them and returns to the list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine.UI;

public class ManageOrderAdmin : MonoBehaviour {
    public InputField SelectInput;
    public OrderPage OPage;
    public Text TypeText;
    public RectTransform ProductList;
    public GameObject OrderWindows;
    public GameObject OrderInformation;
    public GameObject NullText;
    /// <summary>
    /// State code sent with every list request; "all" or a code from "0" to "8", as translated by
    /// ConversionState.
    /// </summary>
    public string State = "all";
    /// <summary>
    /// Last search text seen by Select, so the same text does not trigger a second request.
    /// </summary>
    private string SelectText = string.Empty;
    
    /// <summary>
    /// Large-image path of the order currently open in the detail panel, copied from its list item
    /// and shown by ShowBigImage.
    /// </summary>
    private string BigImage;

    public ManageOrderPaving PavingInit;
    /// <summary>
    /// Paving path from the detail reply's "xml" node, or empty when that node has no "paving"
    /// attribute; ShowPaving passes it on.
    /// </summary>
    private string PavingFilePath;
    private Image SceneImage;
    private Text NumberText;
    private Text TimeText;
    private Text WayText;
    private Text OtherExpensesText;
    private Text TotalText;
    private Text PayText;
    private Text StateText;
    private Text NameAndPhoneText;
    private Text AddressText;
    private Text NoteText;
    private GameObject PavingBtn;
	// Use this for initialization
    void Start()
    {
        // Every path below must exist under OrderInformation, or this lookup throws and the detail
        // panel cannot be filled later.
        SceneImage = OrderInformation.transform.FindChild("OrderPanel/Product/SceneImage").GetComponent<Image>();
        NumberText = OrderInformation.transform.FindChild("OrderPanel/Other/NumberText").GetComponent<Text>();
        TimeText = OrderInformation.transform.FindChild("OrderPanel/Other/TimeText").GetComponent<Text>();
        WayText = OrderInformation.transform.FindChild("OrderPanel/Other/WayText").GetComponent<Text>();
        OtherExpensesText = OrderInformation.transform.FindChild("OrderPanel/Other/OtherExpensesText").GetComponent<Text>();
        TotalText = OrderInformation.transform.FindChild("OrderPanel/Other/TotalText").GetComponent<Text>();
        PayText = OrderInformation.transform.FindChild("OrderPanel/Other/PayText").GetComponent<Text>();
        StateText = OrderInformation.transform.FindChild("OrderPanel/Other/StateText").GetComponent<Text>();
        NameAndPhoneText = OrderInformation.transform.FindChild("OrderPanel/Other/NameAndPhoneText").GetComponent<Text>();
        AddressText = OrderInformation.transform.FindChild("OrderPanel/Other/AddressText").GetComponent<Text>();
        NoteText = OrderInformation.transform.FindChild("OrderPanel/Other/NoteText").GetComponent<Text>();
        PavingBtn = OrderInformation.transform.FindChild("OrderPanel/Product/PavingBtn").gameObject;
        // The paving button stays hidden until a detail reply supplies a paving path.
        PavingBtn.SetActive(false);
    }
    /// <summary>
    /// Maps a state code to its label, for example "3" becomes "In treatment"; any code not listed
    /// returns an empty string, so the label shows just "State：".
    /// </summary>
    private string ConversionState(string _orderState) {
        string tmpState = string.Empty;
        switch (_orderState) {
            //xml for all state;
            case "all":
                tmpState = "All";
                break;
            case "0":
                tmpState = "In confirmation";
                break;
            case "1":
                tmpState = "Unpaid";
                break;
            case "2":
                tmpState = "Paid";
                break;
            case "3":
                tmpState = "In treatment";
                break;
            case "4":
                tmpState = "Delivered";
                break;
            case "5":
                tmpState = "Received";
                break;
            case "6":
                tmpState = "Refund";
                break;
            case "7":
                tmpState = "Completed";
                break;
            case "8":
                tmpState = "Abnormal order";
                break;
        }
        return tmpState;
    }

    /// <summary>
    /// Switches the list filter, for example GetOrder("2") sets the heading to "State：Paid", then
    /// reloads the list with that state.
    /// </summary>
    public void GetOrder(string _state)
    {
            State = _state;
            TypeText.text = "State：" + ConversionState(_state);
            GetNetOrder();
    }

    //获取所有订单
    private void GetNetOrder()
    {
            WWWForm WWWF = new WWWForm();
            WWWF.AddField("a", "orderlist");
            WWWF.AddField("username", UserDataHelper.User_Name);
            WWWF.AddField("state", State);
            // The search term comes from SelectInput, not from the field passed to Select.
            WWWF.AddField("select", SelectInput.text);
            WWW WWWN = new WWW(GlobalClass.NetworkApi, WWWF);
			UguiWaitingBox.Show("Get data...",WWWN,(WWW WWWResult)=> {
				// The waiting box is closed before the reply is checked, so it is gone in the
				// success, parse-failure and network-failure paths alike.
				UguiWaitingBox.Close();
				if (string.IsNullOrEmpty(WWWResult.error))
				{
					try{
						string Xml = WWWResult.text;
						XmlDocument XmlDoc = new XmlDocument();
						XmlDoc.LoadXml(Xml);
						XmlNodeList TmpNodeList = XmlDoc.SelectSingleNode("note").ChildNodes;
						ArrayList TmpItems=new ArrayList();
						// The empty-result text shows only when the reply has no orders; with
						// orders it is hidden again.
						NullText.SetActive(TmpNodeList.Count == 0);
                        foreach (XmlNode TmpNode in TmpNodeList)
						{
							// A missing attribute makes Value throw, which lands in the catch
							// below; the page then keeps its previous items and a server error is
							// shown.
							string TmpID = TmpNode.Attributes["id"].Value;
							string TmpOrder = TmpNode.Attributes["orderid"].Value;
							string TmpTime = TmpNode.Attributes["time"].Value;
							string TmpTotal = TmpNode.Attributes["total"].Value;
							string TmpPaid = TmpNode.Attributes["paid"].Value;
							string TmpState = TmpNode.Attributes["state"].Value;
							string TmpShipping = TmpNode.Attributes["shipping"].Value;
							string TmpRemaks = TmpNode.Attributes["remaks"].Value;
							string TmpMinthumb = TmpNode.Attributes["minthumb"].Value;
							string TmpThumb = TmpNode.Attributes["thumb"].Value;
							string TmpUsername = TmpNode.Attributes["username"].Value;
							string TmpPhone = TmpNode.Attributes["phone"].Value;
							string TmpAddress = TmpNode.Attributes["address"].Value;
							OrderData TmpOrderData = new OrderData(TmpID,TmpOrder,TmpTime,TmpTotal,TmpPaid,TmpState,TmpShipping,TmpRemaks,TmpMinthumb,TmpThumb,TmpUsername,TmpPhone,TmpAddress);
							TmpItems.Add(TmpOrderData);
						}
						OPage.SetItems(TmpItems);
					}catch{
						UguiMessageBox.Show("Message","Server failure");
					}
				}
				else
				{
					UguiMessageBox.Show("Message","Network connection failure");
				}
			});
    }
    //Get data after change order state
    public void UpdateDate()
    {
        GetNetOrder();
    }
    
    public void Select(InputField InputText)
    {
        // Requests only when the text differs from the last search, so retyping the same term does
        // nothing.
        if (InputText.text != SelectText)
        {
            SelectText = InputText.text;
            UpdateDate();
        }
    }

    /// <summary>
    /// Item must carry a ManageOrderBase, and its name must be the order id sent to the server.
    /// </summary>
    public void ShowInformation(GameObject Item)
    {
        OrderWindows.SetActive(false);
        OrderInformation.SetActive(true);
        GetOrderInformation(Item);
    }
	//获取订单详细数据
	private void GetOrderInformation(GameObject Item)
	{
		WWWForm WWWF = new WWWForm();
        WWWF.AddField("a", "orderinfo");
        // The list item's GameObject name is used as the order id.
        WWWF.AddField("id", Item.name);
		WWW WWWN = new WWW(GlobalClass.NetworkApi, WWWF);
		UguiWaitingBox.Show("Get data...",WWWN,(WWW WWWResult)=> {
			// The waiting box stays open until CreatProducts finishes; a reply that is not a "note"
			// document closes it here, as the list fetch's failure does.
			if (string.IsNullOrEmpty(WWWResult.error))
			{
                string Xml = WWWResult.text;
                XmlDocument XmlDoc = new XmlDocument();
                XmlNodeList TmpNodeList;
                try{
                    // A reply that is not XML, or has no "note" root, throws here and is caught.
                    // Such a reply ends this handler before any label is touched.
                    XmlDoc.LoadXml(Xml);
                    TmpNodeList = XmlDoc.SelectSingleNode("note").ChildNodes;
                }catch{
                    UguiWaitingBox.Close();
                    UguiMessageBox.Show("Message","Server failure");
                    return;
                }
                // Header fields are copied from the list item's stored values, not from this
                // reply; only products, other expenses, paving and remarks come from the server.
                ManageOrderBase TmpOrderBase = Item.GetComponent<ManageOrderBase>();
                SceneImage.sprite = TmpOrderBase.MinImage;
                NumberText.text = "No.：" + TmpOrderBase.OrderNumber;
                TimeText.text = "Time：" + TmpOrderBase.OrderTime;
                WayText.text = "Delivery method：" + TmpOrderBase.OrderWay;
                TotalText.text = "Total：" + TmpOrderBase.OrderTotal;
                PayText.text = "Actual payment：" + TmpOrderBase.OrderPay;
                StateText.text = "State：" + ConversionState(TmpOrderBase.OrderState);
                NameAndPhoneText.text = "Name：" + TmpOrderBase.CustomerName + "       Tel：" + TmpOrderBase.CustomerPhone;
                AddressText.text = "Address：" + TmpOrderBase.CustomerAddress;
                BigImage = TmpOrderBase.BigImage;
                StartCoroutine(CreatProducts(TmpNodeList));
			}
			else
			{
                UguiMessageBox.Show("Message","Network connection error");
			}
		});
	}

	/// <summary>
	/// Walks the detail reply's children. Each "pro" node becomes a product row, and the "xml" node
	/// fills the other-expenses, paving and remarks fields. Only at the end does it close the
	/// waiting box.
	/// </summary>
	IEnumerator CreatProducts(XmlNodeList nodes)
    {
        WWW LoadTexture=null;
		foreach (XmlNode node in nodes)
		{
			if (node.Name == "pro")
			{
				string ProductId = node.Attributes["proid"].Value;
                // Products missing from the local GlobalClass.Products table are skipped silently,
                // so the row count can be smaller than the number of "pro" nodes.
                if (GlobalClass.Products.ContainsKey(ProductId))
				{
					ProductData TmpData=GlobalClass.Products[ProductId];

					GameObject TmpGO = Instantiate(Resources.Load("Manage/OrderProductBase")) as GameObject;
					// The row is named by product id; ShowProduct reads this name back through the
					// image button's parent.
					TmpGO.name = ProductId;
					TmpGO.transform.SetParent(ProductList,false);
                    TmpGO.transform.FindChild("ProductText").GetComponent<Text>().text = "No.：" + TmpData.Name + "\nSize：" + TmpData.Size;
					TmpGO.transform.FindChild("PeiceText").GetComponent<Text>().text = node.Attributes["price"].Value;
					TmpGO.transform.FindChild("SumText").GetComponent<Text>().text = node.Attributes["number"].Value;
					TmpGO.transform.FindChild("NoteText").GetComponent<Text>().text = node.Attributes["remaks"].Value;
                    LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(TmpData.MinPath));
                    // Waits for each thumbnail before the next row is made, so rows appear one at
                    // a time.
                    yield return LoadTexture;
                    // On a load error the row keeps the prefab's default image but still gets its
                    // click handler.
                    if (string.IsNullOrEmpty(LoadTexture.error))
                    {
                        TmpGO.transform.Find("ProductImage").GetComponent<Image>().sprite = ImageTool.LoadSpritSelfZoomByPath(LoadTexture.texture, 60, 60, true, true, false);
                    }
                    TmpGO.transform.FindChild("ProductImage").GetComponent<ButtonClick>().ButtonOnClick += ShowProduct;
				}
			}
			else if (node.Name == "xml")
			{
				OtherExpensesText.text = "Other：" + node.Attributes["other"].Value;
                // "paving" is optional, but "other" and "remaks" are read unguarded and must be
                // present.
                PavingFilePath = node.Attributes["paving"] != null ? node.Attributes["paving"].Value : string.Empty;
                if (PavingFilePath == string.Empty)
                {
                    PavingBtn.SetActive(false);
                }
                else {
                    PavingBtn.SetActive(true);
                }
				NoteText.text = "Remarks：" + node.Attributes["remaks"].Value;
			}
		}
        UguiWaitingBox.Close();
	}
    /// <summary>
    /// Builds the caption from the local product data. For example, Name "A12" with an empty Size
    /// gives "No.：A12" followed by spaces. Both empty gives no caption, and nothing opens for an
    /// unknown id.
    /// </summary>
    private void ShowProduct(Button Btn)
    {
        string tmpid = Btn.transform.parent.name;
        if (GlobalClass.Products.ContainsKey(tmpid))
        {
            ProductData TmpData = GlobalClass.Products[tmpid];

            string tmpnumber = TmpData.Name;
            string tmpsize = TmpData.Size;

            string tmptext = string.Empty;
            if (!string.IsNullOrEmpty(tmpnumber))
            {
                tmptext = "No.：" + tmpnumber + "        ";
            }
            if (!string.IsNullOrEmpty(tmpsize))
            {
                tmptext = tmptext + "Size：" + tmpsize;
            }
            string tmppath = "file://" + GlobalClass.EscapeURL(TmpData.BigPath);
            
            uguiShowProduct.Show(tmppath, tmptext);
            
        }
    }
    /// <summary>
    /// Shows the open order's large image with no caption; before any detail has been opened,
    /// BigImage is null.
    /// </summary>
    public void ShowBigImage()
    {
        uguiShowProduct.Show(BigImage, string.Empty);
    }
    /// <summary>
    /// Empties the detail labels, destroys the product rows and swaps back to the list window, so
    /// the next opened order starts from blank fields.
    /// </summary>
    public void CloseInformation()
    {
        SceneImage.sprite = null;
        NumberText.text = string.Empty;
        TimeText.text = string.Empty;
        WayText.text = string.Empty;
        TotalText.text = string.Empty;
        PayText.text = string.Empty;
        NameAndPhoneText.text = string.Empty;
        StateText.text = string.Empty;
        AddressText.text = string.Empty;
        BigImage = string.Empty;
        OtherExpensesText.text = string.Empty;
        NoteText.text = string.Empty;
        ClearList(ProductList);
        Resources.UnloadUnusedAssets();
        

        OrderWindows.SetActive(true);
        OrderInformation.SetActive(false);
    }

    /// <summary>
    /// Destroy is deferred until the end of the frame, so GetChild(i) indices stay valid across the
    /// loop. DetachChildren then empties the list at once, and new rows added this frame are not
    /// mixed with the old ones.
    /// </summary>
    private void ClearList(RectTransform List)
    {
        int childCount = List.childCount;
        for (int i = 0; i < childCount; i++)
        {

            GameObject.Destroy(List.GetChild(i).gameObject);
        }
        List.DetachChildren();
        Resources.UnloadUnusedAssets();
    }
    public void ShowPaving()
    {
        // Uses the path from the last detail reply; the button that calls this is only shown when
        // that path is non-empty.
        PavingInit.LoadPaving(PavingFilePath);
    }
    /// <summary>
    /// Hands the given input field to ASRController.Show.
    /// </summary>
    public void ASR(InputField CallBackField)
    {
        ASRController.Show(CallBackField);
    }
}
