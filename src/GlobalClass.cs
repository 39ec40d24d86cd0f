/*
 * Static helpers and shared state for the whole app. Parsed XML data (product menu and contents,
 * layouts, layout moves, scene types) is cached in static fields, and later calls reuse it until
 * ClearMemory or ResetProductContent drops it. Per-brand and per-user folder paths are built under
 * the persistent data path, and each folder is created on demand. Also provides parsers for
 * vectors and colors, screen-fitting math, Unix time conversion, MD5 hashing and two DES formats.
 * Most path builders read UserDataHelper.Brand or User_Name, so those must be set before the paths
 * are used.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Security.Cryptography; //引用MD5命名空间 

public class GlobalClass
{
    public static string HideSceneName = string.Empty;
    public static string OpenSceneName = "JXKT110_720";
    public static string UnLoadSceneName = string.Empty;
    public static float AnimSpeed = 0.3f;
    public static bool IsTouch = false;

    private static string _persistentDataPath;
    /// <summary>
    /// Caches Application.persistentDataPath on the first read and returns the cached value
    /// afterwards.
    /// </summary>
    public static string persistentDataPath
    {
        get
        {
            if (string.IsNullOrEmpty(_persistentDataPath))
            {
                _persistentDataPath = Application.persistentDataPath;
            }
            return _persistentDataPath;
        }
    }

    public static string UserProductPid = "upeizhuanbao";

    /// <summary>
    /// ClearMemory sets this to null rather than to an empty table, so code reading it after a
    /// clear finds null.
    /// </summary>
    public static Hashtable SceneClicks = new Hashtable();
    public static Color SelectModeColor = Color.green;

    public static FileDownloaded.AppPlatform App_Type = FileDownloaded.AppPlatform.Ios;
    /// <summary>
    /// AppUpdate.NeedUpdate compares this part by part with the server version.
    /// </summary>
    public static string AppVersion = "6.0.1";

    public static string NetworkUrl = "https://app.vendor.example";
    public static string NetworkApi = NetworkUrl + "/front/?m=interface";
    /// <summary>
    /// Built on every read, so it reflects the current user name.
    /// </summary>
    public static string UpdateUrl { get { return NetworkUrl + "/front/?m=api&a=updatepermissions&username=" + UserDataHelper.User_Name; } }

    public static XmlNodeList ProductMenuNodes = null;
    public static Dictionary<string, ProductData> Products = null;
    public static XmlNodeList SceneTypeNodes = null;
    public static Hashtable HXLayout = null;
    public static List<LayoutMoveData> LayoutMoves = null;
    /// <summary>
    /// Each of the two caches is loaded only while it is null. Both files come from the brand xml
    /// folder. User products, when their file exists, are appended after the brand's own, and
    /// because the dictionary keeps the first entry per cid, a brand product wins over a user
    /// product with the same cid. Products is assigned before parsing, so an exception is only
    /// logged and the dictionary keeps whatever was added up to that point.
    /// </summary>
    public static void SetProductMenuAndContent()
    {
        XmlDocument XDT = new XmlDocument();
        try
        {
            if (ProductMenuNodes == null)
            {
                XDT.Load(GetXml_Path() + "/products_menu.xml");
                ProductMenuNodes = XDT.SelectSingleNode("note").ChildNodes;
            }

            if (Products == null)
            {
                Products = new Dictionary<string, ProductData>();
                XDT.Load(GetXml_Path() + "/products_content.xml");
                if (File.Exists(GetUserProduct_Path() + "/products_content.xml"))
                {
                    XmlDocument UserXDT = new XmlDocument();

                    UserXDT.Load(GetUserProduct_Path() + "/products_content.xml");

                    XmlNodeList UserProductNodes = UserXDT.SelectSingleNode("note").ChildNodes;
                    // ImportNode copies each node, so the user list does not change during the
                    // loop; walking it backwards puts the last user product first among the
                    // appended nodes.
                    for (int i = UserProductNodes.Count - 1; i >= 0; i--)
                    {
                        XmlNode node = XDT.ImportNode(UserProductNodes[i], true);
                        XDT.SelectSingleNode("note").AppendChild(node);
                    }
                }
                XmlNodeList nodes = XDT.SelectSingleNode("note").ChildNodes;
                foreach (XmlNode node in nodes)
                {
                    string cid = node.Attributes["cid"] != null ? node.Attributes["cid"].Value : string.Empty;
                    string title = node.Attributes["title"] != null ? node.Attributes["title"].Value : string.Empty;

                    string ptitle = node.Attributes["ptitle"] != null ? node.Attributes["ptitle"].Value : string.Empty;
                    string parentid = node.Attributes["parentid"] != null ? node.Attributes["parentid"].Value : string.Empty;
                    // A node with no protype whose parentid equals UserProductPid is treated as
                    // public.
                    string protype = node.Attributes["protype"] != null ? node.Attributes["protype"].Value : (parentid == UserProductPid ? "public" : string.Empty);
                    string src = node.Attributes["src"] != null ? node.Attributes["src"].Value : string.Empty;
                    string bigthumb = node.Attributes["bigthumb"] != null ? node.Attributes["bigthumb"].Value : string.Empty;
                    string puthumb = node.Attributes["puthumb"] != null ? node.Attributes["puthumb"].Value : string.Empty;
                    string size = node.Attributes["size"] != null ? node.Attributes["size"].Value : string.Empty;
                    List<string> ProductEffects = new List<string>();
                    // Collects xiaoguo1, xiaoguo2 and so on in order, stopping at the first
                    // missing or empty attribute; so xiaoguo1 and xiaoguo3 without xiaoguo2 yields
                    // one effect.
                    for (int i = 1; i > 0; )
                    {
                        if (node.Attributes["xiaoguo" + i] != null && node.Attributes["xiaoguo" + i].Value != string.Empty)
                        {
                            ProductEffects.Add(node.Attributes["xiaoguo" + i].Value);
                            i++;
                        }
                        else
                        {
                            break;
                        }
                    }

                    List<PeiJian> PJs = new List<PeiJian>();

                    // Accessories use the same numbering: peijianN gives the id, pnN and psN give
                    // the optional number and size, and the list stops at the first missing or
                    // empty peijianN.
                    for (int i = 1; i > 0; )
                    {
                        if (node.Attributes["peijian" + i] != null && node.Attributes["peijian" + i].Value != string.Empty)
                        {
                            string PJid = node.Attributes["peijian" + i].Value;
                            string PJnum = node.Attributes["pn" + i] != null ? node.Attributes["pn" + i].Value : string.Empty;
                            string PJsize = node.Attributes["ps" + i] != null ? node.Attributes["ps" + i].Value : string.Empty;
                            PJs.Add(new PeiJian(PJid, PJnum, PJsize));
                            i++;
                        }
                        else
                        {
                            break;
                        }
                    }

                    // When cids are duplicated, the first node read is kept.
                    if (!Products.ContainsKey(cid))
                    {
                        Products.Add(cid, new ProductData(cid, parentid, protype, title, src, puthumb, bigthumb, size, ptitle, ProductEffects, PJs));
                    }
                }
            }
        }
        catch (Exception Ex)
        {
            Debug.Log(Ex.Message + "\n" + Ex.Data);
        }
    }

    /// <summary>
    /// SetProductMenuAndContent only loads caches that are null, so both are cleared first to force
    /// a fresh read of the files.
    /// </summary>
    public static void ResetProductContent()
    {
        ProductMenuNodes = null;
        Products = null;
        SetProductMenuAndContent();
    }

    public static void GetHXLayout()
    {
        if (HXLayout == null)
        {
            // The table is assigned before loading, so later calls skip loading even after a
            // failure; a failure replaces it with an empty table. Each entry maps a node's id to
            // its XmlNode, and the first node per id is kept.
            HXLayout = new Hashtable();
            try
            {
                XmlDocument XDT = new XmlDocument();
                XDT.Load(GetXml_Path() + "/layout.xml");
                XmlNodeList nodes = XDT.SelectSingleNode("note").ChildNodes;
                foreach (XmlNode node in nodes)
                {
                    string HxId = node.Attributes["id"].Value;
                    if (!HXLayout.Contains(HxId))
                    {
                        HXLayout.Add(node.Attributes["id"].Value, node);
                    }
                }
            }
            catch (Exception E)
            {
                Debug.Log(E.Message);
                HXLayout = new Hashtable();
            }
        }
    }

    public static void GetLayoutMove()
    {
        if (LayoutMoves == null)
        {
            // As with HXLayout, any failure leaves an empty list rather than a partial one, and
            // the non-null list stops later reloads. The rooms of each top-level node become
            // LMoveData entries with a title, a position parsed by StringToVector3 and a
            // movescene.
            LayoutMoves = new List<LayoutMoveData>();
            try
            {
                XmlDocument XDT = new XmlDocument();
                XDT.Load(GetXml_Path() + "/layout_move.xml");
                XmlNodeList nodes = XDT.SelectSingleNode("note").ChildNodes;
                for (int i = 0; i < nodes.Count; i++)
                {
                    XmlNode node = nodes[i];
                    string Title = node.Attributes["title"].Value;
                    XmlNodeList RoomNodes = node.ChildNodes;
                    List<LMoveData> LDatas = new List<LMoveData>();
                    for (int j = 0; j < RoomNodes.Count; j++)
                    {
                        XmlNode roomnode = RoomNodes[j];
                        string title = roomnode.Attributes["title"].Value;
                        Vector3 position = StringToVector3(roomnode.Attributes["position"].Value);
                        string movescene = roomnode.Attributes["movescene"].Value;
                        LDatas.Add(new LMoveData(title, position, movescene));
                    }
                    LayoutMoves.Add(new LayoutMoveData(Title, LDatas));
                }
            }
            catch (Exception)
            {
                LayoutMoves = new List<LayoutMoveData>();
            }
        }
    }

    public static float GetScaleSceneHeight()
    {
        // Screen height scaled to a 1024-wide reference: a 1920×1080 screen gives 1080 × 1024 /
        // 1920 = 576.
        return (float)Screen.height * (1024.0f / (float)Screen.width);
    }

    //以","分割
    public static Vector3 StringToVector3(string text)
    {
        // Accepts text such as (1, 2, 3): the parentheses are removed and the parts split on
        // commas. float.Parse uses the current culture and throws on fewer than three parts or a
        // bad number.
        string[] Temps = text.Replace("(", string.Empty).Replace(")", string.Empty).Split(',');
        return new Vector3(float.Parse(Temps[0]), float.Parse(Temps[1]), float.Parse(Temps[2]));
    }
    public static Vector4 StringToVector4(string text)
    {
        string[] Temps = text.Replace("(", string.Empty).Replace(")", string.Empty).Split(',');
        // Unlike the other parsers, any missing or unparsable component becomes 0, so (1, 2) gives
        // (1, 2, 0, 0).
        float x = 0;
        float y = 0;
        float z = 0;
        float w = 0;
        try
        {
            x = float.Parse(Temps[0]);
        }
        catch { }
        try
        {
            y = float.Parse(Temps[1]);
        }
        catch { }
        try
        {
            z = float.Parse(Temps[2]);
        }
        catch { }
        try
        {
            w = float.Parse(Temps[3]);
        }
        catch { }

        return new Vector4(x, y, z, w);
    }
    public static Vector2 StringToVector2(string text)
    {
        string[] Temps = text.Replace("(", string.Empty).Replace(")", string.Empty).Split(',');
        return new Vector2(float.Parse(Temps[0]), float.Parse(Temps[1]));
    }

    public static Color StringToColor(string text)
    {
        // Parses the text between the first ( and the first ), as in Unity's RGBA(1.000, 0.000,
        // 0.000, 1.000) form, and needs four components. With no (, IndexOf returns -1, so parsing
        // starts at the beginning.
        int StarIndex = text.IndexOf("(") + 1;
        int EndIndex = text.IndexOf(")");
        string[] Temps = text.Substring(StarIndex, EndIndex - StarIndex).Split(',');
        return new Color(float.Parse(Temps[0]), float.Parse(Temps[1]), float.Parse(Temps[2]), float.Parse(Temps[3]));
    }

    public static string GetZF_Path() {
        string PZF_Path = persistentDataPath + "/Files/" + UserDataHelper.Brand + "/uploadfile";
        return GetPath(PZF_Path);
    }

    public static string GetUserProduct_Path()
    {
        string UPath = persistentDataPath + "/Files/user/" + UserDataHelper.User_Name;
        return GetPath(UPath);
    }

    public static string GetHelp_Path() {
        string Help_Path = persistentDataPath + "/Files/help";
        return GetPath(Help_Path);
    }


    public static string GetZDYHP_Path() {
        string path = persistentDataPath + "/User/" + UserDataHelper.User_Name + "/" + UserDataHelper.Brand + "/ZDYHP";
        return GetPath(path);
    }

    public static string GetZJBDX_Path() {
        string ZJBDX_Path = persistentDataPath + "/User/" + UserDataHelper.User_Name + "/" + UserDataHelper.Brand + "/ZJBDX";
        return GetPath(ZJBDX_Path);
    }
    public static string GetUserPlan_Path() {
        string Plan_Path = persistentDataPath + "/User/" + UserDataHelper.User_Name + "/Plan";
        return GetPath(Plan_Path);
    }

    public static string GetScene_Path()
    {
        string path = persistentDataPath + "/Files/scene";
        return GetPath(path);
    }
    public static string GetProduct_Path() {
        // Role 5 reads products from the per-user folder instead of the brand's upload folder.
        if (UserDataHelper.Role == "5")
        {
            return GetUserProduct_Path();
        }
        string path = persistentDataPath + "/Files/" + UserDataHelper.Brand + "/uploadfile";
        return GetPath(path);
    }
    public static string GetXml_Path() {
        string path = persistentDataPath + "/Files/" + UserDataHelper.Brand + "/xml";
        return GetPath(path);
    }
    public static string GetApp_FilePath() {
        string path = persistentDataPath + "/Files";
        return GetPath(path);
    }
    public static string GetApp_Temp() {
        string path = persistentDataPath + "/Files/Temp";
        return GetPath(path);
    }
    public static string GetBrand_TempPath() {
        string path = persistentDataPath + "/Files/" + UserDataHelper.Brand + "/temp";
        return GetPath(path);
    }
    public static string GetBrand_FilePath() {
        string UPath = persistentDataPath + "/Files/" + UserDataHelper.Brand;
        return GetPath(UPath);
    }
    public static string GetUser_FilePath() {
        string path = persistentDataPath + "/User/" + UserDataHelper.User_Name;
        return GetPath(path);
    }
    public static string GetUser_VRPath() {
        string path = persistentDataPath + "/User/" + UserDataHelper.User_Name + "/VR";
        return GetPath(path);
    }
    public static string GetUser_PrintPath() {
        string path = persistentDataPath + "/User/" + UserDataHelper.User_Name + "/Print";
        return GetPath(path);
    }
    /// <summary>
    /// Creates the folder, including any missing parents, when it is absent, so every getter that
    /// calls this creates its directory as a side effect.
    /// </summary>
    public static string GetPath(string path) {
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        return path;
    }
    public static string GetPinhuaImage_Path() {
        string path = persistentDataPath + "/Files/" + UserDataHelper.Brand + "/assetbunldeimages/Pinhua";
        return GetPath(path);
    }
    public static string GetHuapianImage_Path() {
        string path = persistentDataPath + "/Files/" + UserDataHelper.Brand + "/assetbunldeimages/Huapian";
        return GetPath(path);
    }
    public static string GetZjbdxImage_Path() {
        string path = persistentDataPath + "/Files/" + UserDataHelper.Brand + "/assetbunldeimages/ZjBdx";
        return GetPath(path);
    }
    public static string GetIrregularImage_Path() {
        string path = persistentDataPath + "/Files/" + UserDataHelper.Brand + "/assetbunldeimages/Irregular";
        return GetPath(path);
    }
    public static string GetConventionImage_Path() {
        string path = persistentDataPath + "/Files/" + UserDataHelper.Brand + "/assetbunldeimages/Convention";
        return GetPath(path);
    }
    public static string GetAssetBunlde_Path() {
        string AssetBunlde_Path = persistentDataPath + "/Files/" + UserDataHelper.Brand + "/assetbunldes";
        return GetPath(AssetBunlde_Path);
    }


    public static void GetSceneType()
    {
        XmlDocument XDT = new XmlDocument();
        // Unlike the cached loaders, this reloads on every call and lets exceptions reach the
        // caller.
        XDT.Load(GetBrand_FilePath() + "/xml/typeclass.xml");
        SceneTypeNodes = XDT.SelectSingleNode("note").ChildNodes;
    }

    public static UniWebViewEdgeInsets GetInsetsByHeight(UniWebViewEdgeInsets insets)
    {
        // Fits a 1024×768 layout to the screen height: S is height / 768, and the spare width is
        // split between the left and right insets. On 1920×1080, S is 1.40625, the scaled width is
        // 1440, and 240 pixels are added to each side inset.
        float S = UniWebViewHelper.screenHeight / 768.0f;
        return new UniWebViewEdgeInsets(Mathf.FloorToInt(insets.top * S), Mathf.FloorToInt((UniWebViewHelper.screenWidth - 1024.0f * S) / 2.0f + insets.left * S), Mathf.FloorToInt(insets.bottom * S), Mathf.FloorToInt((UniWebViewHelper.screenWidth - 1024.0f * S) / 2.0f + insets.right * S));
    }
    public static UniWebViewEdgeInsets GetInsetByWidth(UniWebViewEdgeInsets insets)
    {
        // Mirrors the method above, scaling by width and centring vertically. On 1920×1080, S is
        // 1.875, the scaled height is 1440, and (1080 − 1440) / 2 = −180 is added to top and
        // bottom, so the insets shrink on screens wider than 4:3.
        float S = UniWebViewHelper.screenWidth / 1024.0f;
        return new UniWebViewEdgeInsets(Mathf.FloorToInt((UniWebViewHelper.screenHeight - 768.0f * S) / 2.0f + insets.top * S), Mathf.FloorToInt(insets.left * S), Mathf.FloorToInt((UniWebViewHelper.screenHeight - 768.0f * S) / 2.0f + insets.bottom * S), Mathf.FloorToInt(insets.right * S));
    }
    ///MD5加密
    public static string MD5Encrypt(string EncryptString)
    {
        MD5 Md5 = new MD5CryptoServiceProvider();
        // Hashes the ASCII bytes and returns 32 lowercase hex digits; non-ASCII characters become
        // ? before hashing.
        string SecurityString = BitConverter.ToString(Md5.ComputeHash(System.Text.Encoding.ASCII.GetBytes(EncryptString))).Replace("-", string.Empty);
        return SecurityString.ToLower();
    }
    public static string GetUrlParameter(string Url, string ParameterName)
    {
        // Both the pattern and the URL are lowercased, so the match ignores case and the value
        // comes back lowercase: for a.php?Id=AB&x=1 and id, the result is ab. No match returns an
        // empty string.
        Regex r = new Regex(@"(?:^|\?|&)" + ParameterName.ToLower() + @"=([^&]*)(?:&|$)");
        Match m = r.Match(Url.ToLower());
        if (m.Success)
        {
            {
                return m.Groups[1].Value;
            }

        }
        return string.Empty;
    }
    public static string EscapeURL(string path)
    {
        return path;
    }
    public static bool IsEnableVR()
    {
        // True only for aspect ratios above 3:2: 1920×1080 (1.78) qualifies, 1024×768 (1.33) does
        // not.
        return Screen.width / (float)Screen.height > 1.5f;
    }
    /// <summary>
    /// Unix时间戳转本地时间
    /// </summary>
    /// <param name="Unix"></param>
    /// <returns></returns>
    public static DateTime UnixToDateTime(string Unix)
    {
        try
        {
            // Seconds since the Unix epoch, converted to local time; a non-numeric or out-of-range
            // input returns DateTime.MinValue.
            long T = long.Parse(Unix);
            DateTime dateTimeStart = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1)); // 当地时区
            return dateTimeStart.AddSeconds(T);
        }
        catch
        {
            return DateTime.MinValue;
        }
    }
    public static string DateTimeToUnix(System.DateTime datetime)
    {
        DateTime dateTimeStart = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1)); // 当地时区
        // The cast drops fractional seconds, and the epoch is taken in local time to match
        // UnixToDateTime.
        long timeStamp = (long)(datetime - dateTimeStart).TotalSeconds; // 相差秒数
        return timeStamp.ToString();
    }

    public static Vector2 GetRectSize(RectTransform RT)
    {
        return new Bounds(RT.rect.center, RT.rect.size).size;
    }

    public static void ClearMemory()
    {
        // Clears the static caches so the loaders rebuild them; OpenSceneName becomes empty rather
        // than going back to its starting value.
        if (DownSceneController.Init != null) GameObject.Destroy(DownSceneController.Init.gameObject);
        ProductMenuNodes = null;
        if (Products != null) Products.Clear();
        Products = null;
        SceneTypeNodes = null;
        HXLayout = null;
        SceneClicks = null;
        OpenSceneName = string.Empty;
        HideSceneName = string.Empty;
        FloatingController.Hide();
    }
    public static string GetDeviceId()
    {
        string DeviceId = string.Empty;
        string path = persistentDataPath + "/DeviceId.txt";
        if (File.Exists(path))
        {
            DeviceId = File.ReadAllText(path);
        }
        // The id is saved to DeviceId.txt on first use, so later calls return the saved value even
        // if SystemInfo reports a different one.
        if (DeviceId == string.Empty)
        {
            DeviceId = SystemInfo.deviceUniqueIdentifier;
            Debug.Log(DeviceId);
            File.WriteAllText(path, DeviceId);
        }
        return DeviceId;
    }

    /// <summary>
    /// Fixed IV shared by EncryptDES and DecryptDES.
    /// </summary>
    private static byte[] Keys = Encoding.ASCII.GetBytes("YOUR_IV_");
    //使用加密密钥加密字符串
    public static string EncryptDES(string encryptString, string encryptKey = "12345678")
    {
        try
        {
            

                    // Only the first eight characters of the key are used. A shorter key makes
                    // Substring throw, and then, as on any failure here, the input comes back
                    // unchanged.
                    byte[] rgbKey = Encoding.UTF8.GetBytes(encryptKey.Substring(0, 8));
            byte[] rgbIV = Keys;
            byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);
            DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
            MemoryStream mStream = new MemoryStream();
            CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
            cStream.Write(inputByteArray, 0, inputByteArray.Length);
            cStream.FlushFinalBlock();
            return Convert.ToBase64String(mStream.ToArray());
        }
        catch 
        {
            return encryptString;
        }
    }
    //使用加密密钥解密以Base64字符串形式存储的已加密字符串
    //只有在加密的密钥与解密密钥相同的情况下才能完成操作
    public static string DecryptDES(string decryptString, string decryptKey = "12345678")
    {
        try
        {
            // Needs the same key as EncryptDES; a wrong key, bad padding or non-Base64 input is
            // caught and the input string is returned as it was.
            byte[] rgbKey = Encoding.UTF8.GetBytes(decryptKey.Substring(0, 8));
            byte[] rgbIV = Keys;
            byte[] inputByteArray = Convert.FromBase64String(decryptString);
            DESCryptoServiceProvider DCSP = new DESCryptoServiceProvider();
            MemoryStream mStream = new MemoryStream();
            CryptoStream cStream = new CryptoStream(mStream, DCSP.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
            cStream.Write(inputByteArray, 0, inputByteArray.Length);
            cStream.FlushFinalBlock();
            return Encoding.UTF8.GetString(mStream.ToArray());
        }
        catch 
        {
            return decryptString;
        }
    }

    /// <summary>
    /// php加密算法
    /// </summary>
    /// <param name="pToEncrypt">要加密的字符串</param>
    /// <param name="sKey">密钥</param>
    /// <returns></returns>
    public static string DESEnCodePHP(string pToEncrypt, string sKey = "YOUR_KEY")
    {
        // The ASCII bytes of sKey serve as both key and IV, so sKey must be exactly eight ASCII
        // characters for DES; other lengths throw and are not caught here. Output is uppercase
        // hex, two digits per byte.
        DESCryptoServiceProvider des = new DESCryptoServiceProvider();
        byte[] inputByteArray = System.Text.Encoding.UTF8.GetBytes(pToEncrypt);
        ///建立加密对象的密钥和偏移量    
        des.Key = ASCIIEncoding.ASCII.GetBytes(sKey);
        des.IV = ASCIIEncoding.ASCII.GetBytes(sKey);
        System.IO.MemoryStream mStream = new System.IO.MemoryStream();
        CryptoStream cStream = new CryptoStream(mStream, des.CreateEncryptor(), CryptoStreamMode.Write);
        cStream.Write(inputByteArray, 0, inputByteArray.Length);
        cStream.FlushFinalBlock();
        StringBuilder ret = new StringBuilder();
        foreach (byte b in mStream.ToArray())
        {
            ret.AppendFormat("{0:X2}", b);
        }
        return ret.ToString();
    }
    /// <summary>
    /// php解密
    /// </summary>
    /// <param name="pToDecrypt">要解密的字符串</param>
    /// <param name="sKey">密钥</param>
    /// <returns></returns>
    public static string DESCodePHP(string pToDecrypt, string sKey)
    {
        DESCryptoServiceProvider des = new DESCryptoServiceProvider();
        // Reads the input as hex pairs, so 0AFF becomes bytes 0x0A and 0xFF; an odd trailing digit
        // is ignored and a non-hex pair throws.
        byte[] inputByteArray = new byte[pToDecrypt.Length / 2];
        for (int x = 0; x < pToDecrypt.Length / 2; x++)
        {
            int i = (System.Convert.ToInt32(pToDecrypt.Substring(x * 2, 2), 16));
            inputByteArray[x] = (byte)i;
        }
        // Same key-and-IV rule as DESEnCodePHP, except that sKey has no default here.
        des.Key = ASCIIEncoding.ASCII.GetBytes(sKey);
        des.IV = ASCIIEncoding.ASCII.GetBytes(sKey);
        System.IO.MemoryStream ms = new System.IO.MemoryStream();
        CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);
        cs.Write(inputByteArray, 0, inputByteArray.Length);
        cs.FlushFinalBlock();
        return System.Text.Encoding.UTF8.GetString(ms.ToArray());
    }

    public static void ClearList(RectTransform List)
    {
        // Destroy only takes effect at the end of the frame, so DetachChildren empties the parent
        // at once and childCount drops to zero straight away. UnloadUnusedAssets then frees assets
        // that nothing references any more.
        for (int C = 0; C < List.childCount; C++)
        {
            GameObject.Destroy(List.GetChild(C).gameObject);
        }
        List.DetachChildren();
        Resources.UnloadUnusedAssets();
    }
}
