/*
 * Lists, as toggles, the products whose parentname matches the static ParentName, and loads the
 * chosen one's scene additively. The product XML is read only once into the static PSBProductNode.
 * Each toggle is named by its product id, and its node is stored in PSBProductHashTable so
 * LoadScene can look it up from the toggle's name. Scene files are saved on disk wrapped with a
 * version string: a missing file is downloaded and saved, and an out-of-date one prompts for
 * UpdateScene. Every successful path moves the previous scene name into
 * GlobalClass.UnLoadSceneName before loading the new scene.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class PSBLoadProduct : MonoBehaviour 
{
	
	/// <summary>
	/// Static, so the parsed list is shared by every instance and survives scene loads; it is
	/// filled only while still null.
	/// </summary>
	public static XmlNodeList PSBProductNode;	//传入的节点，我们要幸存在这个节点下找品牌名字
	
	public static string ParentName;			//从其他类调用时设置的父品牌

	public RectTransform ProductList;			//产品列表
	/// <summary>
	/// Maps a product id to its XML node; LoadProduct adds the entries and LoadScene reads them.
	/// </summary>
	public System.Collections.Hashtable PSBProductHashTable = new System.Collections.Hashtable (); // 装载product对应的节点
	void Start()
	{
		
		if (ModeStaticClass.ModeClass.IsPSB)// 若果是品色比，启动协程
		{
			StartCoroutine ("LoadProduct");
		}
		
	}

	IEnumerator LoadProduct()
	{
		// Waits one frame before reading or touching the list.
		yield return (null);
		if (PSBProductNode == null) 
		{
			// 读取PSBproduct.xml
			string FilePath = GlobalClass.GetXml_Path() + "/psbproduct.xml";
			XmlDocument XDT = new XmlDocument ();
			// XmlDocument.Load throws if the file is missing or malformed, which ends the
			// coroutine before the list is cleared.
			XDT.Load (FilePath);
			PSBProductNode = XDT.SelectSingleNode ("note").ChildNodes;	//装载所有节点
		}
		//加载列表前清空
		ClearList(ProductList);
		
		// Grid layout is off while items are added, and the scroll view is stopped and moved back
		// to its left edge; the grid turns on again at the fifth item or at the end.
		ProductList.transform.parent.parent.GetComponent<ScrollViewGrid>().enabled = false;
		ProductList.transform.parent.parent.GetComponent<ScrollRect>().velocity = Vector2.zero;
		ProductList.anchoredPosition = new Vector2(0,ProductList.anchoredPosition.y);
		
		foreach (XmlNode node in PSBProductNode)		//读取节点下内容
		{
			if (node.Name == "xml" && node.Attributes["parentname"].Value == ParentName)
			{														//判断节点名称为xml和父节点名称             是否存在该品牌父节点
			// A repeated id among the matching nodes makes Hashtable.Add throw.
			PSBProductHashTable.Add(node.Attributes["id"].Value,node);	//product哈希表获取对应id的产品节点
				
				GameObject go = Instantiate (Resources.Load ("Prefabs/PSBProductBase")) as GameObject;	
				go.name = node.Attributes["id"].Value;					//产品节点id作为预制体命名
				go.transform.SetParent (ProductList, false);
				
				go.transform.FindChild ("MainPanel/ProductName").GetComponent<Text> ().text = node.Attributes ["title"].Value;
				
				//产品图片的路径
				string ImagePath = "file://" + GlobalClass.EscapeURL(GlobalClass.GetProduct_Path () + "/" + node.Attributes ["src"].Value);
				go.GetComponent<ImageItem> ().ImagePath = ImagePath;
				
				// A product whose scene file is not on disk yet is shown at half opacity but can
				// still be chosen; choosing it starts a download.
				if (!File.Exists (GlobalClass.GetScene_Path () + "/" + node.Attributes ["scenename"].Value + ".unity3d"))
				{
					//如果 场景没有下载，图片变灰
					go.GetComponent<ImageItem> ().ImageBase.color=new Color(1f,1f,1f,0.5f);
				}
				
				if (node.Attributes["scenename"].Value == GlobalClass.OpenSceneName)
				{
					//场景名相同表示现在展示的是他的产品，默认选择
					go.GetComponent<Toggle>().isOn = true;
					//禁用选择选框
					go.GetComponent<Toggle>().interactable = false;
				}
				go.GetComponent<Toggle>().group = ProductList.GetComponent<ToggleGroup>();

				// ToggleValueChange passes the toggle, whose name is the product id, to
				// PSBProduct_Click.
				go.GetComponent<ToggleValueChange>().ValueChange+=new ToggleValueChange.ToggleValueChangeEventHandler(PSBProduct_Click);
				
				if(ProductList.childCount == 5)
				{
					ProductList.transform.parent.parent.GetComponent<ScrollViewGrid>().enabled = true ;
				}
				
				yield return(null);
			}
		}
		
		
		
		if(!ProductList.transform.parent.parent.GetComponent<ScrollViewGrid>().enabled)
		{
			
			ProductList.transform.parent.parent.GetComponent<ScrollViewGrid>().enabled = true;
		}
		
	}
	
	
	public void PSBProduct_Click(Toggle Tog)
	{
		//点击选择，加载场景
		if(Tog.isOn)
		{
			//设置为不可选择，点击选择同场景会报错
			Tog.interactable=false;
			//同步协同加载场景
			StartCoroutine(LoadScene(Tog.name));
		}else
		{//防止点击过快会选择两个，所以直接禁用
			Tog.interactable=false;
		}
	}
	private IEnumerator LoadScene( string Id )
	{
		XmlNode TempNode = (XmlNode)PSBProductHashTable [Id];	//获取点击节点信息
		string SceneName = TempNode.Attributes ["scenename"].Value;	//获取点击节点的场景命名
		// Choosing the scene that is already open does nothing.
		if (SceneName != GlobalClass.OpenSceneName)	//防止同数据请WWW读取
		{
			//判断场景是否存在即下载
			if (!File.Exists (GlobalClass.GetScene_Path () + "/" + SceneName + ".unity3d"))
			{
				
				WWW LoadScene = new WWW (TempNode.Attributes ["url"].Value);		//从连接的xml协程读取
				
				UguiWaitingBox.Show("Download file...",LoadScene,delegate(WWW WWWResult) 
				{
					
					UguiWaitingBox.Close();
					if(string.IsNullOrEmpty(WWWResult.error))
					{
						string outpath = GlobalClass.GetScene_Path () + "/" + SceneName + ".unity3d";
						// The downloaded bytes are saved wrapped with the node's version, the same
						// form ByteToStruct unpacks in the local branch, so later loads can
						// compare versions.
						File.WriteAllBytes(outpath, PressData.StructToByte(new MySceneFile(WWWResult.bytes,TempNode.Attributes ["version"].Value)));
						UguiWaitingBox.Show ("Loading...");
						
						PeiZhuanController.SceneTemp = LoadScene.assetBundle;//从Unity3d文件加载进内存
						// The old scene name moves to UnLoadSceneName before OpenSceneName
						// changes, because the new scene is added rather than swapped in.
						GlobalClass.UnLoadSceneName = GlobalClass.OpenSceneName;
						GlobalClass.OpenSceneName = SceneName;
						
						SceneManager.LoadSceneAsync (SceneName, LoadSceneMode.Additive);//异步加载场景
						
					}else
					{
						UguiMessageBox.Show("Message", "File download failed");
					}
				});
				
			}else
			{
				UguiWaitingBox.Show ("Loading...");
				WWW LoadScene = new WWW ("file://" + GlobalClass.EscapeURL(GlobalClass.GetScene_Path () + "/" + SceneName + ".unity3d"));

				yield return(LoadScene);
				
				if(string.IsNullOrEmpty(LoadScene.error))
				{
					MySceneFile msf = PressData.ByteToStruct(LoadScene.bytes);
					// When the saved version matches the node's, the scene loads at once;
					// otherwise the user chooses between downloading it again and opening the
					// older copy.
					if(msf.Version == TempNode.Attributes ["version"].Value)
					{
						
						PeiZhuanController.SceneTemp = AssetBundle.LoadFromMemory(msf.AbByte);//从Unity3d文件加载进内存
						GlobalClass.UnLoadSceneName = GlobalClass.OpenSceneName;
						GlobalClass.OpenSceneName = SceneName;
						
						SceneManager.LoadSceneAsync (SceneName, LoadSceneMode.Additive);//异步加载场景
						
					}else
					{
						UguiWaitingBox.Close();
						UguiMessageBox.Show("Message", "This file has been updated. Do you need to update it?", UguiMessageButtonStyle.OkAndCanel
						                    , delegate(UguiMessageButton Ubtn)
						                    {
							if(Ubtn == UguiMessageButton.Ok)
							{
								UpdateScene(TempNode.Attributes ["url"].Value,SceneName,TempNode.Attributes ["version"].Value);
							}else
							{
								// Choosing Cancel still opens the scene from the older bytes
								// already read.
								PeiZhuanController.SceneTemp = 	AssetBundle.LoadFromMemory(msf.AbByte);//从Unity3d文件加载进内存
								GlobalClass.UnLoadSceneName = GlobalClass.OpenSceneName;
								GlobalClass.OpenSceneName = SceneName;
							
								SceneManager.LoadSceneAsync (SceneName, LoadSceneMode.Additive);//异步加载场景
							}
						});
					}
				}else
				{
					UguiWaitingBox.Close();
					UguiMessageBox.Show("Message", "Load failure");
				}

			}
		} 
	}

	

	
	/// <summary>
	/// Downloads the scene again from Url, overwrites the saved file with the new Version, then
	/// loads it the same way as a first download.
	/// </summary>
	private void UpdateScene(string Url ,string SceneName, string Version)
	{
		WWW LoadScene = new WWW (Url);		//从连接的xml协程读取
		
		UguiWaitingBox.Show("Download file...",LoadScene,delegate(WWW WWWResult) 
		{
			
			UguiWaitingBox.Close();
			if(string.IsNullOrEmpty(LoadScene.error))
			{
				string outpath = GlobalClass.GetScene_Path () + "/" + SceneName + ".unity3d";
				File.WriteAllBytes(outpath, PressData.StructToByte(new MySceneFile(LoadScene.bytes,Version)));
				UguiWaitingBox.Show ("Loading...");

				PeiZhuanController.SceneTemp = LoadScene.assetBundle;//从Unity3d文件加载进内存
				GlobalClass.UnLoadSceneName = GlobalClass.OpenSceneName;
				GlobalClass.OpenSceneName = SceneName;


				SceneManager.LoadSceneAsync (SceneName, LoadSceneMode.Additive);//异步加载场景
			
			}else
			{
				UguiMessageBox.Show("Message", "File download failed");
			}
		});
	}
	
	/// <summary>
	///清空列表
	/// </summary>
	/// <param name="List"></param>
	private void ClearList(RectTransform List)
	{
		// Destroy takes effect at the end of the frame, so childCount stays fixed and the loop
		// reaches every child; DetachChildren empties the transform at once.
		for(int i=0 ;i<List.childCount;i++)
		{
			Destroy(List.GetChild(i).gameObject);
		}
		List.DetachChildren();
		Resources.UnloadUnusedAssets();
	}
	
}
