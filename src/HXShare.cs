/*
 * Shows a sliding panel that lists saved VR views matching the scenes of the current layout, posts
 * that set of scenes to the server as a share, and records the returned share in the local
 * VRList.xml. ShowPanel slides the panel in and then runs LoadShareItems, which reads the layout's
 * scene nodes from GlobalClass.HXLayout, finds a saved view for each scene in VRList.xml, adds one
 * clickable item per match, and leaves only the matched scenes in SceneList. Submit reads that
 * SceneList, so it sends whatever the last panel load found. On success AddUserVR appends a new
 * entry to VRList.xml. ShowVR_Click opens a saved view as a six-face skybox, and HidePanel slides
 * the panel out and empties the list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Xml;
using DG.Tweening;
using System.Security.Cryptography;
using System.Linq;
using System.IO; 
using UnityEngine.Events;
public class HXShare : MonoBehaviour {
	public string HXId;
	public string HXNumber;
	public string HXImagePath;
	public List<HXFPointInformation> HXPoints;
	public string ImageSize;

	public RectTransform Panel;
	public RectTransform List;
	/// <summary>
	/// Set in Awake by the first instance only; later instances leave it pointing at the first.
	/// </summary>
	public static HXShare Init;
	
	private Dictionary<string,string> SceneList=new Dictionary<string, string>();
	void Awake(){
		if(Init==null)
		{
			Init=this;
		}
	} 
	public void ShowPanel()
	{
		if(!Panel.gameObject.activeSelf)
		{
			Panel.gameObject.SetActive(true);
			// Items load only after the 0.3 s slide has finished, and the check above keeps an
			// already open panel from loading them a second time.
			Panel.DOAnchorPosX(0,0.3f).OnComplete(()=>{
				StartCoroutine(LoadShareItems());
			});
		}
	}

	IEnumerator LoadShareItems(){
		Debug.Log(HXId);
		if(GlobalClass.HXLayout.Contains(HXId))
		{
			Debug.Log(HXId+"ok");
			XmlNodeList SceneNodes=((XmlNode)GlobalClass.HXLayout[HXId]).ChildNodes;

			SceneList.Clear();
			foreach(XmlNode node in SceneNodes)
			{
				// Key is the scene number and the value is "scene*title"; the title at index 1 is
				// later shown as the space type. A repeated scene attribute makes Dictionary.Add
				// throw.
				SceneList.Add(node.Attributes["scene"].Value,node.Attributes["scene"].Value+"*"+node.Attributes["title"].Value);
				Debug.Log(node.Attributes["scene"].Value);
			}

			// remaining counts scenes still lacking a saved view, so the scan stops once each has one.
			Dictionary<string,string> tempList=new Dictionary<string, string>();
			int remaining=SceneList.Count;
			string XmlPath=GlobalClass.GetUser_VRPath()+"/VRList.xml";
			
			if(File.Exists(XmlPath))
			{
				XmlDocument XDT=new XmlDocument();
				XDT.XmlResolver=null;
				XDT.Load(XmlPath);
				XmlNodeList nodes=XDT.SelectNodes("note/VR");
				// Walks the entries from last to first, and AddUserVR appends new entries at the
				// end, so the most recently saved view of each scene is the one picked.
				for(int i=nodes.Count-1;i>=0;i--)
				{
					if(remaining>0)
					{
						string SceneNumber=nodes[i].Attributes["title"].Value;
						string[] Strs=nodes[i].Attributes["url"].Value.Split(new char[]{'/'});
						// The saved id is the last '/' segment of the url, for example "x/y/abc"
						// gives "abc".
						string id=Strs[Strs.Length-1];
						if(SceneList.ContainsKey(SceneNumber))
						{
							if(tempList.ContainsKey(SceneNumber))
							{
								continue;
							}
							// The value grows to "scene*title*id", for example "A1*Bedroom*abc";
							// Submit sends these strings.
							tempList.Add(SceneNumber,SceneList[SceneNumber]+"*"+id);
							remaining--;
							string Id=nodes[i].Attributes["id"].Value;
							string CreatTime=nodes[i].Attributes["time"].Value;
							string Url=nodes[i].Attributes["url"].Value;
							string Image=GlobalClass.GetUser_VRPath()+"/"+Id+"/Image.jpg";
							
							
							// The item is named with the entry id so that ShowVR_Click can find
							// the view's folder from Item.name.
							GameObject go=Instantiate(Resources.Load("PeiZhuan/VRBase")) as GameObject;	
							go.name=Id;
							string[] StyleAndType=DataHelper.GetSceneStyleAndType(SceneNumber);
							string Style=StyleAndType[0];
							string Type=SceneList[SceneNumber].Split(new char[]{'*'})[1];
							go.transform.FindChild("Title").GetComponent<Text>().text="No.："+SceneNumber+"\nStyle："+Style+"\nSpace："+Type+"\nTime："+CreatTime;
							go.transform.FindChild("VRImage").GetComponent<Image>().sprite=ImageTool.LoadSpritByPath(Image,true);
							go.GetComponent<UIEvent>().OnClick+=ShowVR_Click;
							go.transform.SetParent(List,false);
							// Waits one frame after each created item, so a long list is built
							// over several frames.
							yield return null;
						}
					}
					else
					{
						break;
					}
				}
			}

			// Scenes with no saved view are dropped here. If VRList.xml is missing, the list ends
			// up empty and Submit shows the no-combinations message.
			SceneList=tempList;
		}
	}
	public void Submit()
	{
		if(SceneList.Count>=1)
		{
			#region 组合提交到服务器上
			#region createVR
			
			WWWForm form=new WWWForm();
			form.AddField("a","layoutShare");
			form.AddField("scene_id",HXId);
			form.AddField("username",UserDataHelper.User_Name);

			string content=string.Empty;

			foreach(string SceneNumber in SceneList.Keys)
			{
				content+=SceneList[SceneNumber]+"$";
			}

			// Strips the trailing '$'. The Count check above ensures content is not empty at this
			// point.
			content=content.Remove(content.Length-1);
			form.AddField("content",content);

			string address=string.Empty;
			for(int i=0;i<HXPoints.Count;i++)
			{
				address+=HXPoints[i].Text+"*"+HXPoints[i].Position+"$";
			}
			// Each point adds "text*position$". This expects at least one point, because Remove is
			// given Length-1.
			address=address.Remove(address.Length-1);
			form.AddField("address",address);
			form.AddField("size",ImageSize);
			Debug.Log(content);

			WWW www = new WWW(GlobalClass.NetworkApi,form);
			UguiWaitingBox.Show("In submission...",www,(WWWResult)=>{
				UguiWaitingBox.Close();
				if(string.IsNullOrEmpty(WWWResult.error))
				{
					// The reply is split on '*': the first part is the status ("1" for success,
					// "-1" for failure) and the second is a message or the share url.
					string[] Result=WWWResult.text.Split(new char[]{'*'});
					
					switch (Result[0])
					{
					case "-1":
						UguiMessageBox.Show("Message",Result[1]);
						break;
					case "1":
						//添加VR文件夹
						AddUserVR(Result[1]);
						ShareController.CreatHXShare(Result[1],HXImagePath,HXNumber);
						break;
					}
					Debug.Log(WWWResult.text);
				}
			});
			#endregion
			#endregion
		}
		else
		{
			UguiMessageBox.Show("Message","There are no available sharing combinations");
		}
	}
	private string AddUserVR(string Url){
		//添加VR文件夹
		string XmlPath=GlobalClass.GetUser_VRPath()+"/VRList.xml";
		if(!File.Exists(XmlPath))
		{
			string str="<?xml version=\"1.0\" encoding=\"UTF-8\"?><note><index vrindex='0'/></note>";
			File.WriteAllText(XmlPath, str);
		}
		
		
		XmlDocument XDT=new XmlDocument();
		XDT.XmlResolver=null;
		XDT.Load(XmlPath);
		
		
		XmlNode root=XDT.SelectSingleNode("note");
		XmlNode node=XDT.SelectSingleNode("note/index");
		// vrindex is the next free folder number. With vrindex 3, the view goes into folder "3",
		// gets entry id "3", and the counter is saved as 4.
		int vrIndex=int.Parse(node.Attributes["vrindex"].Value);
		
		string TempPath=GlobalClass.GetUser_VRPath()+"/"+vrIndex;
		
		Directory.CreateDirectory(TempPath);
		// Copies the layout image into the new folder. If HXImagePath does not exist, this throws
		// before the XML is saved, so the counter is not advanced.
		File.WriteAllBytes(TempPath+"/Image.jpg",File.ReadAllBytes(HXImagePath));
		XmlElement xe=XDT.CreateElement("VR");
		xe.SetAttribute("id",vrIndex.ToString());
		xe.SetAttribute("title",HXNumber);
		xe.SetAttribute("url",Url);
		xe.SetAttribute("time",System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
		xe.SetAttribute("type","1");
		
		
		vrIndex++;
		node.Attributes["vrindex"].Value=vrIndex.ToString();

		root.AppendChild(xe);
		XDT.Save(XmlPath);
		
		return TempPath+"/ShareLogo.jpg";
	}
	public void ShowVR_Click(GameObject Item){
		string Path=GlobalClass.GetUser_VRPath()+"/"+Item.name; 
		FloatingController.Hide();
		Texture2D Front=ImageTool.LoadTexture2DByPath(Path+ "/Front.jpg",true);
		Texture2D Back=ImageTool.LoadTexture2DByPath(Path+ "/Back.jpg",true);
		Texture2D Up=ImageTool.LoadTexture2DByPath(Path+ "/Up.jpg",true);
		Texture2D Down=ImageTool.LoadTexture2DByPath(Path+ "/Down.jpg",true);
		Texture2D Left=ImageTool.LoadTexture2DByPath(Path+ "/Left.jpg",true);
		Texture2D Right=ImageTool.LoadTexture2DByPath(Path+ "/Right.jpg",true);
		// Clamp stops each face from sampling its opposite edge, which would otherwise show as
		// seams where the skybox faces meet.
		Front.wrapMode=TextureWrapMode.Clamp;
		Back.wrapMode=TextureWrapMode.Clamp;
		Up.wrapMode=TextureWrapMode.Clamp;
		Down.wrapMode=TextureWrapMode.Clamp;
		Left.wrapMode=TextureWrapMode.Clamp;
		Right.wrapMode=TextureWrapMode.Clamp;
		
		//加载天空盒
		GameObject skyBox=Instantiate(Resources.Load("UserVR/SkyBox")) as GameObject;
		skyBox.name="SkyBox";
		skyBox.transform.position=Vector3.zero;
		skyBox.transform.FindChild("Front").GetComponent<MeshRenderer>().material.mainTexture=Front;
		skyBox.transform.FindChild("Back").GetComponent<MeshRenderer>().material.mainTexture=Back;
		skyBox.transform.FindChild("Up").GetComponent<MeshRenderer>().material.mainTexture=Up;
		skyBox.transform.FindChild("Down").GetComponent<MeshRenderer>().material.mainTexture=Down;
		skyBox.transform.FindChild("Left").GetComponent<MeshRenderer>().material.mainTexture=Left;
		skyBox.transform.FindChild("Right").GetComponent<MeshRenderer>().material.mainTexture=Right;
		
		
		GameObject panoramic=Instantiate(Resources.Load("UserVR/Panoramic")) as GameObject;
		panoramic.name="Panoramic";
		panoramic.transform.position=Vector3.zero;
		panoramic.GetComponent<UserVRController>().Sky=skyBox;
		// The UI camera and canvas are hidden while the panorama is displayed.
		MenuController.Init.UICanvas.worldCamera.gameObject.SetActive(false);
		MenuController.Init.UICanvas.gameObject.SetActive(false);
	}
	public void HidePanel()
	{
		// The list is cleared and the panel deactivated only after the slide-out finishes, so the
		// next ShowPanel builds the list again.
		Panel.DOAnchorPosX(415,0.3f).OnComplete(()=>{
			GlobalClass.ClearList(List);
			Panel.gameObject.SetActive(false);
		});
	}
}
