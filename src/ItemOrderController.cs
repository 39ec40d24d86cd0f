/*
 * Runs an order form canvas: Show instantiates the prefab and seeds the product list with the
 * product the window was opened for, and the user then adds more products from a picker or a QR
 * scan. Each list item is an OrderProduct named by its product id, and its PriceChange event
 * recalculates the total together with the other-expenses field. Customer details come from manual
 * entry, a saved-customer picker or a scanned XML record, and are shown in a read-only panel.
 * Sumbit checks that this panel is visible and the list is not empty, then SumbitNetWork posts the
 * serialized list, the first product's big image and the customer fields, and closes the window on
 * success. The list children's names, counts and components are the shared state that totals,
 * duplicate checks and submission all read.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Xml;

public class ItemOrderController : MonoBehaviour
{
	/// <summary>
	/// Set by the first instance to run Awake; later instances leave it pointing at the first.
	/// </summary>
	public static ItemOrderController Init;

	/// <summary>
	/// Root that every path looked up in Initialize is relative to.
	/// </summary>
	public RectTransform OrderWindows;
	/// <summary>
	/// Passed to QRCodeValidationView when reading a scanned address.
	/// </summary>
	public string NetAddressUrl;

	Image SceneImage;
	RectTransform ProductList;
	ScrollRect ProductScrollRect;
	Toggle DeleteProductSwitch;
	InputField OtherExpenses;
	Text Total;

	InputField NameInput;
	InputField PhoneInput;
	InputField AddressInput;
	InputField NoteInput;

	Text AddressText;
	GameObject AddressEdit;
	GameObject AddressInformation;

	public string CustomerName;
	public string CustomerPhone;
	public string CustomerAddress;

	/// <summary>
	/// Shipping value sent as "shipping"; it stays "0" until ChangeWay stores a selected toggle's
	/// name.
	/// </summary>
	public string Way;
	public double OrderTotal;

	/// <summary>
	/// Product the window was opened with; its BigPath file is uploaded on submit, so it must stay
	/// a key in GlobalClass.Products.
	/// </summary>
	string Product_Id;

	public ItemOrderController()
	{
		Way = "0";
	}

	/// <summary>
	/// Setup order matters: SetNetInformation calls Initialize, so the cached UI references exist
	/// before any other handler uses them.
	/// </summary>
	public static void Show(string Url, string ProductId)
	{
		GameObject ItemOrderCanvasGo = Instantiate(Resources.Load("ItemOrderCanvas")) as GameObject;
		ItemOrderCanvasGo.name = "ItemOrderCanvas";
		ItemOrderCanvasGo.GetComponent<ItemOrderController>().SetNetInformation(Url, ProductId);
	}

	void Awake()
	{
		if(Init == null)
		{
			Init = this;
		}
	}

	void Initialize()
	{
		// Each lookup assumes the prefab has this exact hierarchy; a renamed child makes FindChild
		// return null and the GetComponent call throw.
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
	
	public void CloseOrderWindows()
	{
		Destroy(this.gameObject);
		// Releases sprites and textures no longer referenced after the canvas is gone.
		Resources.UnloadUnusedAssets();
	}

	public void SetNetInformation(string url, string productId)
	{
		Initialize();

		NetAddressUrl = url;

		Product_Id = productId;
		if(GlobalClass.Products.ContainsKey(Product_Id))
		{
			ProductData data = GlobalClass.Products[Product_Id];

            // One 200x200 sprite serves both as the large scene image and as the first list item's
            // thumbnail.
            Sprite ProductSprite = ImageTool.LoadSpritSelfZoomByPath(data.MinPath, 200, 200, true, true, false);

            SceneImage.sprite = ProductSprite;

			GameObject go =  Instantiate(Resources.Load("Order/OrderProductBase")) as GameObject;
			// Naming the item by product id is what ShowProduct, duplicate checks and
			// SumbitNetWork rely on.
			go.name = Product_Id;

			go.transform.SetParent(ProductList, false);
			go.transform.FindChild("ProductText").GetComponent<Text>().text = "No.：" + data.Name + "\nSize：" + data.Size;
			go.transform.Find("ProductImage").GetComponent<Image>().sprite = ProductSprite;

			// Subscribing here means any change to this item's price or quantity recomputes the
			// total.
			go.GetComponent<OrderProduct>().PriceChange += CalculateTotal;
			go.transform.FindChild("ProductImage").GetComponent<ButtonClick>().ButtonOnClick += ShowProduct;
			go.transform.FindChild("DeletePanel/DeleteBtn").GetComponent<ButtonClick>().ButtonOnClick += DeleteProduct;

			// Runs once so the total shows this product's starting price plus other expenses.
			CalculateTotal();
		}
	}

	//清除列表
	void ClearList(RectTransform List)
	{
		// Destroy is deferred to the end of the frame, so childCount stays fixed during the loop;
		// DetachChildren then empties the list at once.
		for(int i = 0; i < List.childCount; i++)
		{
			Destroy(List.GetChild(i).gameObject);
		}
		List.DetachChildren();
		Resources.UnloadUnusedAssets();
	}

	public void OtherExpensesEndEdit()
	{
		// double.Parse in CalculateTotal throws on text that is not a number, so an empty field, or
		// one such as "." or "-", becomes "0" first.
		double other;
		if(!double.TryParse(OtherExpenses.text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out other))
		{
			OtherExpenses.text = "0";
		}
		CalculateTotal();
	}

	public void OtherExpensesEdit()
	{
		// Keeps at most two decimals: for "12.345" the dot is at 2, which is less than 5 - 2, so
		// the text becomes "12.34".
		if(OtherExpenses.text.Contains(".") && OtherExpenses.text.IndexOf(".") < OtherExpenses.text.Length - 2)
		{
			OtherExpenses.text = OtherExpenses.text.Substring(0, OtherExpenses.text.IndexOf(".") + 3);
		}

		// Drops a leading zero unless a dot follows: "05" becomes "5", while "0.5" is kept.
		if(OtherExpenses.text.Length > 1 && OtherExpenses.text.Substring(0, 1) == "0" && OtherExpenses.text.Substring(1, 1) != ".")
		{
			OtherExpenses.text = OtherExpenses.text.Remove(0, 1);
		}
	}

	//查看商品
	void ShowProduct(Button Btn)
	{
		// The button sits directly under the list item, whose name is the product id.
		string ProductId = Btn.transform.parent.name;
		if(GlobalClass.Products.ContainsKey(ProductId))
		{
			ProductData data = GlobalClass.Products[ProductId];

			string no = data.Name;
			string size = data.Size;
			string caption = string.Empty;
			if(!string.IsNullOrEmpty(no))
			{
				caption = "No.：" + no + "        ";
			}
			
			if(!string.IsNullOrEmpty(size))
			{
				caption += "Size：" + size;
			}

			string url = "file://" + GlobalClass.EscapeURL(data.BigPath);

			uguiShowProduct.Show(url, caption);
		}
	}

	public void ShowSceneImage()
	{
		// Same as ShowProduct, but for the product the window was opened with.
		if(GlobalClass.Products.ContainsKey(Product_Id))
		{
			ProductData data = GlobalClass.Products[Product_Id];

			string no = data.Name;
			string size = data.Size;
			string caption = string.Empty;
			if(!string.IsNullOrEmpty(no))
			{
				caption = "No.：" + no + "        ";
			}
			
			if(!string.IsNullOrEmpty(size))
			{
				caption += "Size：" + size;
			}

			string url = "file://" + GlobalClass.EscapeURL(data.BigPath);

			uguiShowProduct.Show(url, caption);
		}
	}

	/// <summary>
	/// Sums price × quantity over every list item, then adds other expenses; price 12.5 × 2 plus
	/// "3" gives "28.00". The field must hold parseable invariant-culture text or double.Parse
	/// throws.
	/// </summary>
	public void CalculateTotal()
	{
		double total = 0.00;
		for(int i = 0;i<ProductList.childCount;i++)
		{
			double price = ProductList.GetChild(i).GetComponent<OrderProduct>().Price;
			int sum = ProductList.GetChild(i).GetComponent<OrderProduct>().Sum;
			total += price * sum;
		}
		total += double.Parse(OtherExpenses.text, CultureInfo.InvariantCulture);
		Total.text = total.ToString("0.00");
		// The unrounded value is kept for the zero check in Sumbit and is formatted to two
		// decimals only when posted.
		OrderTotal = total;
	}

	public void ChangeWay(Toggle Tog)
	{
		if(Tog.isOn == true)
		{
			// Locking the chosen toggle stops the user from unticking it; when something else
			// turns it off, the else branch makes it clickable again.
			Tog.interactable = false;
			Way = Tog.name;
		}
		else
		{
			Tog.interactable = true;
		}
	}

	/// <summary>
	/// Shows or hides every item's delete panel to match the toggle; items added later start in the
	/// prefab's default state.
	/// </summary>
	public void SwitchDeleteProduct(Toggle Tog)
	{
		if(Tog.isOn == true)
		{
			for(int i = 0;i < ProductList.childCount;i++)
			{
				ProductList.GetChild(i).FindChild("DeletePanel").gameObject.SetActive(true);
			}
		}
		else
		{
			for(int i = 0;i < ProductList.childCount;i++)
			{
				ProductList.GetChild(i).FindChild("DeletePanel").gameObject.SetActive(false);
			}
		}
	}

	void DeleteProduct(Button Btn)
	{
		UguiMessageBox.Show("Message","Are you sure you want to delete the product from the list?", UguiMessageButtonStyle.OkAndCanel, (UguiMessageButton Ubtn) => {
			if(Ubtn == UguiMessageButton.Ok)
			{
				// Detaching first removes the item from ProductList.childCount right away, so the
				// following CalculateTotal no longer counts it even though Destroy only runs at
				// the end of the frame.
				Btn.transform.parent.parent.parent = null;
				Destroy(Btn.transform.parent.parent.gameObject);
				CalculateTotal();
			}
		});
	}

	public void SelectCustomer()
	{
		CustomerViewer.Show((string[] Results) => {
			// Results is read as name, phone, address; the callback needs at least three entries.
			SetAddress(Results[0], Results[1], Results[2]);
		});
	}

	public void AddCustomer()
	{
		if(NameInput.text != string.Empty)
		{
			if(PhoneInput.text != string.Empty)
			{
				if(AddressInput.text != string.Empty)
				{
					// The entered details are applied and shown whichever button is pressed; only
					// Ok also saves them to the server's customer list.
					UguiMessageBox.Show("Message","Do you add information to the customer list?", UguiMessageButtonStyle.OkAndCanel, (UguiMessageButton Ubtn) => {
						CustomerName = NameInput.text;
						CustomerPhone = PhoneInput.text;
						CustomerAddress = AddressInput.text;

						AddressText.text = "Name：" + NameInput.text + "    Tel：" + PhoneInput.text + "\nAddress：" + AddressInput.text;
						AddressEdit.SetActive(false);
						AddressInformation.SetActive(true);

						if(Ubtn == UguiMessageButton.Ok)
						{
							AddCustomer(CustomerName, CustomerPhone, CustomerAddress);
						}
					});
				}
				else
				{
					UguiMessageBox.Show("Message","Please enter your address.");
				}
			}
			else
			{
				UguiMessageBox.Show("Message","Please enter the telephone number.");
			}
		}
		else
		{
			UguiMessageBox.Show("Message","Please enter name.");
		}
	}

	void AddCustomer(string cName, string cPhone, string cAddress)
	{
		WWWForm form = new WWWForm();
		form.AddField("a", "addcustomer");
		form.AddField("username", UserDataHelper.User_Name);
		form.AddField("customername", cName);
		form.AddField("customerphone", cPhone);
		form.AddField("customeraddress", cAddress);

		WWW www = new WWW(GlobalClass.NetworkApi, form);
		
		UguiWaitingBox.Show("Add...", www, (WWW WWWResult) => {
			UguiWaitingBox.Close();

			if(string.IsNullOrEmpty(WWWResult.error))
			{
				// The reply has the form code*message: "1" is success, "-1" carries a message in
				// the second field, and anything else is a failure.
				string[] Result = WWWResult.text.Split('*');
				
				switch(Result[0])
				{
				case "1":
					UguiMessageBox.Show("Message","Customer add success");
					break;
				case "-1":
					UguiMessageBox.Show("Message", Result[1]);
					break;
				default:
					UguiMessageBox.Show("Message","System failure");
					break;
				}
			}
			else
			{
				// On a transport error, Ok retries the same post with the same values, and this
				// can repeat without limit.
				UguiMessageBox.Show("Message","Add failed, do you want to try again?", UguiMessageButtonStyle.OkAndCanel, (UguiMessageButton Ubtn) => {
					if(Ubtn == UguiMessageButton.Ok)
					{
						AddCustomer(cName, cPhone, cAddress);
					}
				});
			}
		});
	}

	/// <summary>
	/// Clears the confirmed customer and switches back to the editor, which makes Sumbit refuse
	/// until an address is confirmed again.
	/// </summary>
	public void EditAddress()
	{
		CustomerName = string.Empty;
		CustomerPhone = string.Empty;
		CustomerAddress = string.Empty;

		AddressInformation.SetActive(false);
		AddressEdit.SetActive(true);
	}

	public void SetAddress(string cName, string cPhone, string cAddress)
	{
		CustomerName = cName;
		CustomerPhone = cPhone;
		CustomerAddress = cAddress;

		AddressText.text = "Name：" + cName + "    Tel：" + cPhone + "\nAddress：" + cAddress;
		AddressEdit.SetActive(false);
		AddressInformation.SetActive(true);
	}

	public void Sumbit()
	{
		// Only a visible information panel counts as a confirmed address, and SetAddress or the
		// AddCustomer dialog is what makes it visible.
		if(AddressInformation.activeSelf == true)
		{
			if(ProductList.childCount != 0)
			{ 
				// A zero total is allowed after confirmation, for example a list whose prices are
				// all 0 with no other expenses.
				if(OrderTotal == 0)
				{
					UguiMessageBox.Show("Message","The total is 0. Are you sure you want to submit it?", UguiMessageButtonStyle.OkAndCanel, (UguiMessageButton Ubtn) => {
						if(Ubtn == UguiMessageButton.Ok)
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
				UguiMessageBox.Show("Message","Please select at least one product");
			}
		}
		else
		{
			UguiMessageBox.Show("Message","Please confirm receipt information");
		}
	}

	//提交订单
	void SumbitNetWork()
	{
		// Items become id*price*quantity*note, joined with "$": two items give
		// "7*12.5*2*red$9*3*1*".
		string pro = string.Empty;

		for(int j = 0, total = ProductList.childCount;j < total;j++)
		{
			OrderProduct op = ProductList.GetChild(j).GetComponent<OrderProduct>();
			// Invariant culture keeps a dot as the decimal separator whatever the device locale
			// is.
			string price = op.Price.ToString(CultureInfo.InvariantCulture);
			string sum = op.Sum.ToString();
			string remaks = op.Note;
			string productId = ProductList.GetChild(j).name;
			
			pro = pro + productId + "*" + price + "*" + sum + "*" + remaks;

			if(j != ProductList.childCount - 1)
			{
				pro += "$";
			}
		}

		// Reads the whole large image of the opening product into memory for the "post" field.
		byte[] imageBytes = File.ReadAllBytes(GlobalClass.Products[Product_Id].BigPath);

		WWWForm form = new WWWForm();
		form.AddField("a", "orderadd");
		form.AddBinaryData("post", imageBytes);
		form.AddField("pro", pro);
		form.AddField("shipping", Way);
		form.AddField("other", OtherExpenses.text);
		form.AddField("remaks", NoteInput.text);
		form.AddField("sname", CustomerName);
		form.AddField("saddress", CustomerAddress);
		form.AddField("stel", CustomerPhone);
		form.AddField("total", OrderTotal.ToString("0.00", CultureInfo.InvariantCulture));
		form.AddField("username", UserDataHelper.User_Name);

		WWW www = new WWW(GlobalClass.NetworkApi, form);

		UguiWaitingBox.Show("Submit...", www, (WWW WWWResult) => {
			UguiWaitingBox.Close();

			if(string.IsNullOrEmpty(WWWResult.error))
			{
				string[] Result = WWWResult.text.Split('*');
				
				switch(Result[0])
				{
				case "1":
					// On success the second reply field is the order number; the window then
					// closes and destroys itself.
					UguiMessageBox.Show("Message","Order submission success\nNo.：" + Result[1]);
					CloseOrderWindows();
					break;
				case "-1":
					UguiMessageBox.Show("Message",Result[1]);
					break;
				default:
					UguiMessageBox.Show("Message","System failure");
					break;
				}
			}
			else
			{
				UguiMessageBox.Show("Message","Network connection error, please try again");
			}
		});
	}

	//二维码扫描添加商品
	public void QRAddProduct()
	{
		QRViewer.Show((string Result) => {
			// Accepts only scanned text containing the app's network URL, then takes its "id"
			// query parameter.
			if(Result.Contains(GlobalClass.NetworkUrl))
			{
				string Id = GlobalClass.GetUrlParameter(Result, "id");
				if(Id != string.Empty)
				{
					for(int i = 0; i < ProductList.childCount; i++)
					{
						// Rejects an id already in the list, because items are named by product
						// id.
						if(Id == ProductList.GetChild(i).name)
						{
							UguiMessageBox.Show("Message","The product is already on the list.");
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

	public void ShowAddProduct()
	{
		// Collects the ids already in the list, with null values, for the product picker.
		Hashtable htList = new Hashtable();
		for(int i = 0; i < ProductList.childCount; i++)
		{
			htList.Add(ProductList.GetChild(i).name, null);
		}
		
		ProductViewer.Show(htList, AddProductInList);
	}

	//添加商品
	public void AddProductInList(ArrayList SelectProducts)
	{
		StartCoroutine(CreatProduct(SelectProducts));
	}

	/// <summary>
	/// Builds one list item for each selected id that exists in GlobalClass.Products and whose
	/// ParentId is not the user's own product folder id.
	/// </summary>
	IEnumerator CreatProduct(ArrayList SelectProducts)
	{
		UguiWaitingBox.Show("Add...");

		// Waiting one frame lets the waiting box draw before the loading work starts.
		yield return null;

		for(int i = 0; i < SelectProducts.Count; i++)
		{
			string ProductId = SelectProducts[i].ToString();
			if(GlobalClass.Products.ContainsKey(ProductId))
			{
				ProductData data = GlobalClass.Products[ProductId];
				if(data.ParentId != GlobalClass.UserProductPid)
				{
					GameObject go =  Instantiate(Resources.Load("Order/OrderProductBase")) as GameObject;
					go.name = ProductId;

					go.transform.SetParent(ProductList, false);
					go.transform.FindChild("ProductText").GetComponent<Text>().text = "No.：" + data.Name + "\nSize：" + data.Size;

					WWW LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(data.MinPath));
					// Waits for the thumbnail to load from disk; if loading fails, the item keeps
					// the prefab's default image.
					yield return LoadTexture;
					if(string.IsNullOrEmpty(LoadTexture.error))
					{
						go.transform.Find("ProductImage").GetComponent<Image>().sprite = ImageTool.LoadSpritSelfZoomByPath(LoadTexture.texture, 60, 60, true, true, false);
					}
					LoadTexture.Dispose();

					go.GetComponent<OrderProduct>().PriceChange += CalculateTotal;
					go.transform.FindChild("ProductImage").GetComponent<ButtonClick>().ButtonOnClick += ShowProduct;
					go.transform.FindChild("DeletePanel/DeleteBtn").GetComponent<ButtonClick>().ButtonOnClick += DeleteProduct;
				}
			}
		}

		UguiWaitingBox.Close();

		// Zero scrolls the list to the bottom, where the new items are.
		ProductScrollRect.verticalNormalizedPosition = 0;
	}

	public void Add_Address()
	{
		QRCodeValidationView.Show(NetAddressUrl,(string Result) => {
			XmlDocument xml = new XmlDocument();
			// With no resolver the parser fetches no external DTDs or entities referenced by the
			// scanned text.
			xml.XmlResolver = null;
			xml.LoadXml(Result);
			// Expects a root "note" holding an "xml" element with name, tel, address and rem
			// attributes; a missing node or attribute throws.
			XmlNode Note = xml.SelectSingleNode("note/xml");

			SetAddress(Note.Attributes["name"].Value, Note.Attributes["tel"].Value, Note.Attributes["address"].Value);
			NoteInput.text = Note.Attributes["rem"].Value;
		});
	}
}
