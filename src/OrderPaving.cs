/*
 * Builds the paving order window from the paving.xml file in a given directory. LoadPaving starts
 * a coroutine that clears the list and reads the XML. For each entry it creates a PavingBase card
 * with an English label, a pattern image and one PackageBase child for each product id found in
 * GlobalClass.Products. Thumbnails load one at a time with a frame yield between them, so the list
 * fills over several frames. When loading ends the order window hides and the package window
 * shows; BackOrderWindows reverses this and empties the list.
 */
using UnityEngine;
using System.Collections;
using System.Xml;
using System.Collections.Generic;
using UnityEngine.UI;

public class OrderPaving : MonoBehaviour 
{
	public GameObject PackageWindows;
	public GameObject OrderWindows;
	//装载label的父容器
	public RectTransform PavingList;

	//获取铺贴表
	public void LoadPaving(string dirPath)
	{
		//公装铺贴表
		string PavingPath = dirPath + "/paving.xml";
		
		// The coroutine runs on this component, so deactivating or destroying its GameObject stops
		// a load part way.
		StartCoroutine(CreatPavingInformation(PavingPath));
	}
	
	private IEnumerator CreatPavingInformation(string xmlpath)
	{
		//清空父容器，防止多次载
		ClearList(PavingList);
		
		//载入后内容位置重置为 上左
		PavingList.anchoredPosition=new Vector2(0,0);
		
		WWW LoadXml = new WWW("file://" + GlobalClass.EscapeURL(xmlpath));
		//等待载入完毕
		yield return LoadXml;
		
		if(string.IsNullOrEmpty(LoadXml.error))
		{
			
			XmlDocument xmldoc = new XmlDocument();
			//载入铺贴表存入XmlDocument
			xmldoc.LoadXml(LoadXml.text);
			// Every child of the root note element must have objectname, pavingname, pavingnum and
			// productnames attributes; a missing one makes the indexer return null and the .Value
			// access throw.
			XmlNodeList pavnodes = xmldoc.SelectSingleNode("note").ChildNodes;
			//满足铺贴条件的铺贴数据集合
			Hashtable PavingModes = new Hashtable();
			//迭代铺贴表节点
			foreach(XmlNode node in pavnodes)
			{
				// productnames is a $-separated id list, so "A1$B2" gives ["A1","B2"]; an empty
				// attribute still gives one empty string, which the later lookup in
				// GlobalClass.Products skips.
				ArrayList pns = new ArrayList();
				//拆分铺贴数据
				for(int i = 0 ;i< node.Attributes["productnames"].Value.Split('$').Length;i++)
				{
					//存入铺贴数据集合
					pns.Add(node.Attributes["productnames"].Value.Split('$')[i]);
				}
				// Entries are keyed by objectname, so a second node with the same objectname makes
				// Hashtable.Add throw and ends the coroutine.
				PavingModes.Add(node.Attributes["objectname"].Value, new ModePavingInformation( node.Attributes["pavingname"].Value , node.Attributes["pavingnum"].Value , pns ));
			}
			
			// Cards are created in the Hashtable's enumeration order, which does not follow the
			// order of the nodes in the file.
			foreach(DictionaryEntry temp in PavingModes)
			{
				ModePavingInformation paving = (ModePavingInformation)temp.Value;
				if(paving.ProductNames.Count > 0)
				{
					GameObject pav  = Instantiate( Resources.Load("Order/PavingBase"))as GameObject;
					pav.transform.SetParent(PavingList,false);
					pav.name = paving.PavingNum;
					pav.transform.localScale = new Vector3(1f,1f,1f);
					//铺贴名称+编号注名
					pav.transform.FindChild("PavingText").GetComponent<Text>().text=paving.PavingName+"\n"
						+paving.PavingNum.ToUpper();
					//加载铺贴方式图片
					switch(paving.PavingName)
					{
					// Each of the four image styles loads a jpg named after the paving number from
					// its own folder and swaps the Chinese label for an English one; the next
					// three only relabel; any other style keeps the Chinese name and gets no
					// image.
					case "常规铺贴":
						
						pav.transform.FindChild("PavingImage").GetComponent<RawImage>().texture 
							= ImageTool.LoadTexture2DByPath(GlobalClass.GetConventionImage_Path()+"/"+paving.PavingNum+".jpg");
						//英文注名
						pav.transform.FindChild("PavingText").GetComponent<Text>().text="Regular"+"\n"
							+paving.PavingNum.ToUpper();
						break;
					case "组合铺贴":
						pav.transform.FindChild("PavingImage").GetComponent<RawImage>().texture 
							= ImageTool.LoadTexture2DByPath(GlobalClass.GetHuapianImage_Path()+"/"+paving.PavingNum+".jpg");
						//英文注名
						pav.transform.FindChild("PavingText").GetComponent<Text>().text="Combination"+"\n"
							+paving.PavingNum.ToUpper();
						break;
					case "不规则铺贴":
						pav.transform.FindChild("PavingImage").GetComponent<RawImage>().texture 
							= ImageTool.LoadTexture2DByPath(GlobalClass.GetIrregularImage_Path()+"/"+paving.PavingNum+".jpg");
						//英文注名
						pav.transform.FindChild("PavingText").GetComponent<Text>().text="Irregular"+"\n"
							+paving.PavingNum.ToUpper();
						break;
					case "拼花":
						
						pav.transform.FindChild("PavingImage").GetComponent<RawImage>().texture 
							= ImageTool.LoadTexture2DByPath(GlobalClass.GetPinhuaImage_Path()+"/"+paving.PavingNum+".jpg");
						//英文注名
						pav.transform.FindChild("PavingText").GetComponent<Text>().text="Pattern"+"\n"
							+paving.PavingNum.ToUpper();
						break;
					case "背景墙":
						//英文注名
						pav.transform.FindChild("PavingText").GetComponent<Text>().text="Background wall"+"\n"
							+paving.PavingNum.ToUpper();
						break;
					case "腰线":
						//英文注名
						pav.transform.FindChild("PavingText").GetComponent<Text>().text="Waist line"+"\n"
							+paving.PavingNum.ToUpper();
						break;
					case "创意":
						//英文注名
						pav.transform.FindChild("PavingText").GetComponent<Text>().text="Originality"+"\n"
							+paving.PavingNum.ToUpper();
						break;
					}
					
					//迭代铺品类型集合
					for(int i = 0;i<paving.ProductNames.Count;i++)
					{
						WWW LoadTexture = null;
						string id = paving.ProductNames[i].ToString();
						// Ids missing from GlobalClass.Products are skipped without notice, so a
						// card can end up with no products.
						if(GlobalClass.Products.ContainsKey(id))
						{
							//产品数据获取
							ProductData data = GlobalClass.Products[id];
							//建立产品类型父容器
							GameObject pack = Instantiate(Resources.Load("Order/PackageBase"))as GameObject;
							// The package is named with the product id because ShowProduct reads
							// that name back from the thumbnail's parent.
							pack.name = data.Id;
							pack.transform.Find("ProductName").GetComponent<Text>().text=data.Name;
							pack.transform.Find("ProductType").GetComponent<Text>().text=data.Ptitle;
							pack.transform.Find("ProductSize").GetComponent<Text>().text=data.Size;
							
							LoadTexture = new WWW("file://" + GlobalClass.EscapeURL(data.MinPath));
							//载入图片到对应类型的显示图片列表框
							yield return LoadTexture;
							
							// If the thumbnail fails to load, the package is still added but has
							// no sprite.
							if(string.IsNullOrEmpty(LoadTexture.error))
							{
								pack.transform.Find("ProductImage").GetComponent<Image>().sprite=
									ImageTool.LoadSpritSelfZoomByPath(LoadTexture.texture,80,80);
								
							}
							pack.transform.SetParent(pav.transform.FindChild("ProductList").transform,false);
							
							pack.transform.localScale = new Vector3(1f,1f,1f);
							
							pack.transform.Find("ProductImage").GetComponent<ButtonClick>().ButtonOnClick += ShowProduct;
							LoadTexture = null;
							
							// Waiting a frame after each product spreads the instantiation over
							// several frames, so a long list does not stall a single one.
							yield return null;

						} 
					}
					
					// A card whose ids all missed the product table shows the off-shelf message
					// instead of an empty list.
					if(pav.transform.FindChild("ProductList").transform.childCount==0)
					{
						pav.transform.FindChild("Message").GetComponent<Text>().text = "The product has been off the shelf";
						pav.transform.FindChild("Message").gameObject.SetActive(true);
					}
				}
			}
		}else
		{
			Debug.Log(LoadXml.error);
		}
		// These run on both success and failure, so a paving.xml that cannot be read still
		// switches to an empty package window.
		Resources.UnloadUnusedAssets();
		OrderWindows.SetActive(false);
		PackageWindows.SetActive(true);
		
	}
	/// <summary>
	///清空列表
	/// </summary>
	/// <param name="List"></param>
	private void ClearList(RectTransform List)
	{
		// Destroy is deferred to the end of the frame, so childCount does not shrink during the
		// loop and every child is reached; DetachChildren then empties the transform at once so
		// new items can be added in the same frame.
		for(int i=0 ;i<List.childCount;i++)
		{
			Destroy(List.GetChild(i).gameObject);
		}
		List.DetachChildren();
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// 由产品的父节点类型找产品类型
	/// </summary>
	/// <returns>
	/// 产品的类型名
	/// </returns>
	/// <param name='parentid'>
	/// 父节点类型
	/// </param>
	private string GetTypeFromProduct(string parentid)
	{
		// Walks up the menu tree through tid and parentid: it finds the node whose tid matches,
		// returns that node's title if its parentid is "6", and otherwise repeats with that
		// parentid; an id with no match returns an empty string.
		string type = string.Empty;
		
		foreach(XmlNode node in GlobalClass.ProductMenuNodes)
		{
			//父节点找到了
			if(node.Attributes["tid"].Value==parentid)
			{
				//找到顶层父节点,取父节点的type
				if(node.Attributes["parentid"].Value=="6")
				{
					type = node.Attributes["title"].Value;
					break;
				}//父节点继续往上找,当没找到顶层父节点是,type还是为空
				else
				{
					type = GetTypeFromProduct(node.Attributes["parentid"].Value);
					break;
				}
			}
		}
		
		return type;
	}
	
	/// <summary>
	/// 显示单个铺品
	/// </summary>
	/// <param name="Btn">Button.</param>
	private void ShowProduct(Button Btn)
	{
		// The button's parent is the PackageBase object that was named with the product id when it
		// was created.
		string id = Btn.transform.parent.name;
		if(GlobalClass.Products.ContainsKey(id))
		{
			//产品数据获取
			ProductData pdata = GlobalClass.Products[id];
			string no = pdata.Name;
			string size = pdata.Size;
			// Each part is added only when present, so name A1 and size 600x600 give "No.：A1
			// Size：600x600"; with neither, the caption stays empty.
			string caption = string.Empty;
			if(!string.IsNullOrEmpty(no))
			{
				caption = "No.：" + no + "        ";
			}
			if(!string.IsNullOrEmpty(size))
			{
				caption += "Size：" + size;
			}
			
			string url = "file://" + GlobalClass.EscapeURL(pdata.BigPath);
			uguiShowProduct.Show(url, caption);
		}
	}
	/// <summary>
	/// 点击放回。退出铺贴订单窗口按钮
	/// </summary>
	public void BackOrderWindows()
	{
		PackageWindows.SetActive (false);
		ClearList (PavingList);
		OrderWindows.SetActive (true);
		Resources.UnloadUnusedAssets ();
	}
	
}
