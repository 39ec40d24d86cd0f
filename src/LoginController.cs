/*
 * Runs the login scene. At start it shows only the login window and restores a remembered user,
 * then moves the user through role choice, user agreement, registration, verification-code and
 * password-change panels by switching which window GameObject is active. A login posts to
 * GlobalClass.NetworkApi. A status "1" reply leads to fetching scene click counts, and then
 * LoginComplete fills UserDataHelper and passes control to FileDownloaded.Init.TestingFiles. A
 * network error instead checks the locally cached record and loads the "PeiZhuan" scene directly.
 * Fields such as SelectRole, VerificationCodeID, UserName, Password and LoginResults carry values
 * from a click handler to its later network callback, so each flow depends on that order of calls.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;
using System;
using System.IO;
using System.Threading;
using System.Xml;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

/// <summary>
/// Every window reference is used without a null check (VRButton already in Awake), so each must be
/// assigned in the Inspector. Server replies in this class are strings split on '*', where field 0
/// is a status code and, for "-1" and "1", field 1 is a message to show.
/// </summary>
public class LoginController : MonoBehaviour
{
    //登陆界面UI
    public GameObject LoginWindows;
    //身份选择
    public GameObject SelectRoleWindows;
    //用户协议
    public GameObject UserAgreementWindows;
    //注册页面
    public GameObject RegistWindows;
    //免费用户注册教程
    public GameObject FreeRegistWindows;
    //下载提示
    public GameObject DownLoadWindows;
    //修改密码提示
    public GameObject ChangePasswordWindows;
    //下载进度条
    public ImageSlider DownLoadProgress;
    //WWW登陆联网对象
    WWW NetworkObject;
    //注册等到验证码超时秒数
    int WaitVerificationCodeTime;
    //用户选择的身份1(消费者),4(商家)
    string SelectRole = string.Empty;
    //获取验证码唯一ID
    string VerificationCodeID = string.Empty;
    //下载标识
    private bool IsDownStart;
    //下载最大进度值
    private int DownMaxProgress;
    //下载进度值
    private int DownProgress;
    //下载线程
    private Thread DownThread;
    //临时禁用UGUI输入
    public bool EnableTouch;
    public GameObject MainCamera;
    //天空盒背景
    public Transform SkyBox;
    //VR按钮
    public GameObject VRButton;
    //天空盒下载片数
    string[] SkyImages = new string[6] { "Front", "Back", "Left", "Right", "Up", "Down" };
    //静态句柄
    public static LoginController Init;
    //缓存类
    string UserName;
    /// <summary>
    /// Kept as typed between Login_Click and LoginComplete. SubmitLogin and the offline check use
    /// its MD5 hash, and remember-me stores it DES-encrypted.
    /// </summary>
    string Password;
    /// <summary>
    /// The '*'-split reply of the last status "1" login. LoginCallBack must set it before
    /// SceneClickCallBack calls LoginComplete, which reads fields 1 to 11 from it.
    /// </summary>
    string[] LoginResults;
    //缓存压缩包路径
    public static string FilePath = string.Empty;
    //缓存
    public static string DeviceId = string.Empty;

    /// <summary>
    /// Runs before Start, so Init and DeviceId are ready before any button callback can fire.
    /// </summary>
    void Awake()
    {
        // Only the first instance registers itself, and a later LoginController leaves the static
        // handle pointing at the earlier one.
        if (Init == null)
        {
            Init = this;
        }

        // Turns off Unity's default logger for the whole application, so the Debug.Log in
        // LoginCallBack prints nothing.
        Debug.logger.logEnabled = false;
        // The VR button is shown only when GlobalClass.IsEnableVR returns true.
        VRButton.SetActive(GlobalClass.IsEnableVR());
        // Skybox textures are replaced only when all six face images exist. If one is missing,
        // every face keeps its scene material.
        if (FileExists() && SkyBox != null)
        {
            // Each child of SkyBox loads the file that matches its own GameObject name. FileExists
            // checks the six SkyImages names, so child names must match those entries or
            // File.ReadAllBytes will throw.
            for (int i = 0; i < SkyBox.childCount; i++)
            {
                // The 0x0 size is a placeholder that LoadImage replaces with the JPEG's real size.
                // The false argument means no mipmaps are built.
                Texture2D texture = new Texture2D(0, 0, TextureFormat.RGB24, false);
                texture.LoadImage(File.ReadAllBytes(GlobalClass.GetApp_FilePath() + "/BackGround/" + SkyBox.GetChild(i).name + ".jpg"));
                // Clamp stops sampling at a face's edge from wrapping to the opposite edge, which
                // keeps the cube faces from showing seams.
                texture.wrapMode = TextureWrapMode.Clamp;
                SkyBox.GetChild(i).GetComponent<MeshRenderer>().material.mainTexture = texture;
            }
        }
        // DeviceId is static, so it is fetched once per run and survives later reloads of this
        // scene.
        if (DeviceId == string.Empty)
        {
            DeviceId = GlobalClass.GetDeviceId();
        }
    }


    /// <summary>
    /// Returns false at the first missing face. For example, if only "Up.jpg" is absent, the loop
    /// stops at index 4 without checking "Down".
    /// </summary>
    bool FileExists()
    {
        bool IsExists = true;
        for (int i = 0; i < SkyImages.Length; i++)
        {
            if (!File.Exists(GlobalClass.GetApp_FilePath() + "/BackGround/" + SkyImages[i] + ".jpg"))
            {
                IsExists = false;
                break;
            }
        }
        return IsExists;
    }


    /// <summary>
    /// Resets the UI so that only the login window is visible, whatever the window states were in
    /// the saved scene.
    /// </summary>
    void Start()
    {
        // Runs before SetRecordUser, which reads the stored login through DataHelper.
        DataHelper.CreateAllSceneDataBase();
        LoginWindows.SetActive(true);
        RegistWindows.SetActive(false);
        FreeRegistWindows.SetActive(false);
        DownLoadWindows.SetActive(false);
        ChangePasswordWindows.SetActive(false);
        UserAgreementWindows.SetActive(false);
        SelectRoleWindows.SetActive(false);
        //还原上次记录用户
        SetRecordUser();
    }

    //关闭应用程序
    public void Close_Application()
    {
        // Application.Quit has no effect inside the Unity editor. It only closes a built player.
        Application.Quit();
    }

    //设置上次记录登陆用户信息
    void SetRecordUser()
    {
        // Index 0 holds the user name and index 1 the DES-encrypted password. The login paths
        // store two empty strings when remember-me is off, so both non-empty means it was on last
        // time.
        string[] RecordUser = DataHelper.GetLoginUser();
        if (RecordUser[0] != string.Empty && RecordUser[1] != string.Empty)
        {
            LoginWindows.transform.Find("RememberPwd").GetComponent<Toggle>().isOn = true;
            LoginWindows.transform.Find("UserNameInputField").GetComponent<InputField>().text = RecordUser[0];
            // Decrypts with the same key used by EncryptDES in LoginCallBack and LoginComplete. If
            // the key changes in one place only, saved passwords stop restoring.
            LoginWindows.transform.Find("PassWordInputField").GetComponent<InputField>().text = GlobalClass.DecryptDES(RecordUser[1], "12345678");
        }
        else
        {
            LoginWindows.transform.Find("RememberPwd").GetComponent<Toggle>().isOn = false;
        }
    }

    //注册按钮
    public void Regist_Click()
    {
        // Registration always starts from role selection, never directly in RegistWindows.
        LoginWindows.SetActive(false);
        SelectRoleWindows.SetActive(true);
    }

    //用户选择身份按钮回调
    public void SelectRole_Click(Button Btn)
    {
        // Back stays hidden while the buttons animate. ResetRole shows it again.
        SelectRoleWindows.transform.Find("Back").gameObject.SetActive(false);
        ArrayList RoleBtn = new ArrayList();
        SelectRole = Btn.name;
        for (int i = 0; i < SelectRoleWindows.transform.childCount; i++)
        {
            RectTransform Child = SelectRoleWindows.transform.GetChild(i).GetComponent<RectTransform>();
            // Keeps only role buttons by excluding the chosen one and the named non-role children.
            // A new non-role child added to SelectRoleWindows must be excluded here too, or it
            // will be slid away.
            if (Child.name != Btn.name && Child.name != "Back" && Child.name != "RegistHelp" && Child.name != "Message")
                RoleBtn.Add(Child);
        }
        for (int i = 0; i < RoleBtn.Count; i++)
        {

            RectTransform RolePlane = (RectTransform)RoleBtn[i];
            // Only the last tween carries the completion chain, so the centring tween and the
            // delayed window open run once, not once per button. With a single other role button,
            // that button is both first and last.
            if (i == RoleBtn.Count - 1)
            {
                RolePlane.DOLocalMoveY(600, 0.3f, true).OnComplete(delegate ()
                {
                    Btn.GetComponent<RectTransform>().DOAnchorPos(new Vector2(0, 0), 0.3f, true).OnComplete(delegate ()
                    {
                        // Invoke looks the method up by its name string, so renaming
                        // ShowUserAgreementWindows makes this call do nothing, with no compile
                        // error.
                        Invoke("ShowUserAgreementWindows", 0.5f);
                    });
                });
            }
            else
            {
                RolePlane.DOLocalMoveY(600, 0.3f, true);
            }
        }
    }

    //恢复
    void ResetRole()
    {
        SelectRoleWindows.transform.Find("Back").gameObject.SetActive(true);
        SelectRoleWindows.transform.Find("1").GetComponent<RectTransform>().anchoredPosition = new Vector2(200, 0);
        SelectRoleWindows.transform.Find("4").GetComponent<RectTransform>().anchoredPosition = new Vector2(-200, 0);
    }

    //返回按钮回调
    public void RoleBack()
    {
        // Leaves SelectRole unchanged, so the previous choice stays set until another role button
        // is clicked.
        LoginWindows.SetActive(true);
        SelectRoleWindows.SetActive(false);
    }

    //显示用户协议
    private void ShowUserAgreementWindows()
    {
        // The role panel is hidden before ResetRole moves its buttons, so the reset is never seen,
        // and the next visit starts from the original layout.
        SelectRoleWindows.SetActive(false);
        UserAgreementWindows.SetActive(true);
        ResetRole();
        GetUserAgreement();
    }

    //获取用户协议
    private void GetUserAgreement()
    {
        // Posts a = "xieyi" and shows the reply text unchanged in the agreement panel. On a
        // request error the user is returned to the login window after acknowledging the message.
        WWWForm Form = new WWWForm();
        Form.AddField("a", "xieyi");
        WWW www = new WWW(GlobalClass.NetworkApi, Form);
        UguiWaitingBox.Show("Getting User agreement...", www, delegate (WWW WWWResult)
        {
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(WWWResult.error))
            {
                UserAgreementWindows.transform.Find("Panel/Content/Viewport/Text").GetComponent<Text>().text = WWWResult.text;
                // The panel slides to y = 0 from y = 700, where UserAgreementBack and
                // ShowRegistWindows leave it.
                UserAgreementWindows.transform.Find("Panel").DOLocalMoveY(0, 0.3f, false);
            }
            else
            {
                UguiMessageBox.Show("Message", "Failure to obtain User agreement", UguiMessageButtonStyle.Ok, delegate (UguiMessageButton Ubtn)
                {
                    LoginWindows.SetActive(true);
                    UserAgreementWindows.SetActive(false);
                });
            }
        });
    }

    /// <summary>
    /// Declining the agreement slides the panel up to y = 700 and only then swaps windows, so the
    /// slide stays visible.
    /// </summary>
    public void UserAgreementBack()
    {
        UserAgreementWindows.transform.Find("Panel").DOLocalMoveY(700, 0.3f, false).OnComplete(delegate ()
        {
            LoginWindows.SetActive(true);
            UserAgreementWindows.SetActive(false);
        });
    }

    //免费用户注册URL
    string GetFreeRegistUrl()
    {
        // The same fixed address feeds the QR codes in GetInvitecode and FreeRegist_Sumbit.
        return "http://weixin.qq.com/r/PLACEHOLDER_ACCOUNT_ID";
    }

    //显示注册界面
    public void ShowRegistWindows()
    {
        UserAgreementWindows.transform.Find("Panel").DOLocalMoveY(700, 0.3f, false).OnComplete(delegate ()
        {
            UserAgreementWindows.SetActive(false);
            switch (SelectRole)
            {
                case "1":
                    RegistWindows.SetActive(true);
                    RegistWindows.transform.FindChild("Title").GetComponent<Text>().text = "Consumer";
                    RegistWindows.transform.FindChild("InviteCodeInputField").gameObject.SetActive(false);
                    // For role "1" the invite-code field is hidden and both buttons move up to y =
                    // -200 to close the gap. RegistCanel_Click moves them back to -250.
                    RegistWindows.transform.Find("SumbitBtn").GetComponent<RectTransform>().anchoredPosition = new Vector2(RegistWindows.transform.Find("SumbitBtn").GetComponent<RectTransform>().anchoredPosition.x, -200);
                    RegistWindows.transform.Find("CanelBtn").GetComponent<RectTransform>().anchoredPosition = new Vector2(RegistWindows.transform.Find("CanelBtn").GetComponent<RectTransform>().anchoredPosition.x, -200);
                    break;
                case "4":
                    RegistWindows.SetActive(true);
                    RegistWindows.transform.FindChild("Title").GetComponent<Text>().text = "Business user";
                    break;
                case "5":
                    RegistWindows.SetActive(true);
                    RegistWindows.transform.FindChild("Title").GetComponent<Text>().text = "免费用户注册";
                    break;
            }
            // Called again because SelectRole_Click may have been re-run since
            // ShowUserAgreementWindows last reset the role buttons.
            ResetRole();
        });
    }

    //注册界面取消按钮
    public void RegistCanel_Click()
    {
        RegistWindows.transform.FindChild("UserNameInputField").GetComponent<InputField>().text = string.Empty;
        RegistWindows.transform.FindChild("PassWordInputField").GetComponent<InputField>().text = string.Empty;
        RegistWindows.transform.FindChild("SecondPassWordInputField").GetComponent<InputField>().text = string.Empty;
        RegistWindows.transform.FindChild("PhoneNumInputField").GetComponent<InputField>().text = string.Empty;
        RegistWindows.transform.FindChild("VerificationCodeInputField").GetComponent<InputField>().text = string.Empty;
        RegistWindows.transform.FindChild("InviteCodeInputField").GetComponent<InputField>().text = string.Empty;
        RegistWindows.transform.FindChild("InviteCodeInputField").gameObject.SetActive(true);
        RegistWindows.transform.Find("SumbitBtn").GetComponent<RectTransform>().anchoredPosition = new Vector2(RegistWindows.transform.Find("SumbitBtn").GetComponent<RectTransform>().anchoredPosition.x, -250);
        RegistWindows.transform.Find("CanelBtn").GetComponent<RectTransform>().anchoredPosition = new Vector2(RegistWindows.transform.Find("CanelBtn").GetComponent<RectTransform>().anchoredPosition.x, -250);
        LoginWindows.SetActive(true);
        RegistWindows.SetActive(false);
    }

    //免费用户注册界面取消
    public void FreeRegistCanel_Click()
    {
        // Goes back to RegistWindows rather than the login window, because this panel is opened
        // from there by GetInvitecode.
        FreeRegistWindows.SetActive(false);
        RegistWindows.SetActive(true);
    }

    //免费用户注册界面确定按钮,点击保存二维码
    public void FreeRegist_Sumbit()
    {
        string url = GetFreeRegistUrl();
        CreateImageView.Creat(QRTool.CreatQRTextureForString(url, 1), "配砖宝官方微信公众平台", delegate (Texture2D texture)
        {
            byte[] bytes = texture.EncodeToJPG(100);
            if (ImageViewer.SaveImage(bytes, "peizhuanbao"))
            {
                UguiNoticeBox.Show("二维码保存成功");
            }
            else
            {
                UguiMessageBox.Show("Message", "二维码保存失败");
            }
        });
    }

    //获取邀请码
    public void GetInvitecode()
    {
        if (SelectRole == "4")
            Application.OpenURL(GlobalClass.NetworkUrl + "/front/?a=applycode");
        else
        {
            RegistWindows.SetActive(false);
            FreeRegistWindows.SetActive(true);
            FreeRegistWindows.transform.Find("BackGround/QRImage").GetComponent<RawImage>().texture = QRTool.CreatQRTextureForString(GetFreeRegistUrl(), false);
        }
    }

    //访问官网按钮
    public void RalbenixUrl_Click()
    {
        Application.OpenURL("http://www.tilevendor.example");
    }

    //获取离线登陆次数
    public int GetOfflineLoginSum(string Permissions)
    {
        if (Permissions == string.Empty)
        {
            return 3;
        }
        else
        {
            return int.Parse(Permissions.Substring(4, 2));

        }
    }

    //登陆按钮
    public void Login_Click()
    {
        UserName = LoginWindows.transform.Find("UserNameInputField").GetComponent<InputField>().text.ToLower();
        Password = LoginWindows.transform.Find("PassWordInputField").GetComponent<InputField>().text;
        if (UserName != string.Empty)
        {
            if (Password != string.Empty)
            {
                SubmitLogin();
            }
            else
            {
                UguiMessageBox.Show("Message", "Please input a password");
            }
        }
        else
        {
            UguiMessageBox.Show("Message", "Please enter your account number");
        }
    }

    //提交登陆
    void SubmitLogin()
    {
        // Posts a = "nlogin". The password is sent as a lowercased MD5 hash and the device id as
        // an MD5 hash. The WWW object stays in NetworkObject until UguiWaitingBox hands it to
        // LoginCallBack.
        WWWForm form = new WWWForm();
        form.AddField("a", "nlogin");
        form.AddField("name", UserName);
        form.AddField("type", FileDownloaded.Init.GetPlatform());
        form.AddField("password", GlobalClass.MD5Encrypt(Password).ToLower());
        form.AddField("advid", GlobalClass.MD5Encrypt(DeviceId));
        NetworkObject = new WWW(GlobalClass.NetworkApi, form);
        UguiWaitingBox.Show("Log in...", NetworkObject, LoginCallBack);
    }

    //登陆请求回调(在线登陆)
    void LoginCallBack(WWW WWWResult)
    {
        UguiWaitingBox.Close();
        if (string.IsNullOrEmpty(WWWResult.error))
        {
            // A reply with no '*' still yields field 0. An unknown status then falls to the
            // default message, while "-1" with no second field throws on LoginResults[1].
            LoginResults = WWWResult.text.Split('*');
            switch (LoginResults[0])
            {
                case "-1":
                    UguiMessageBox.Show("Message", LoginResults[1]);
                    break;
                case "1":
                    Debug.Log(WWWResult.text);
                    // Online login continues in two more steps: GetSceneClick, then
                    // SceneClickCallBack, which calls LoginComplete whether or not that second
                    // request succeeds.
                    GetSceneClick();
                    break;
                default:
                    UguiMessageBox.Show("Message", "Error, please try again");
                    break;
            }
        }
        else
        {
            //离线登陆
            string[] userinfromation = DataHelper.GetUserInformation(UserName);
            if (userinfromation != null)
            {
                string UserPassword = userinfromation[0];
                string Brand = userinfromation[1];
                string Brand_Name = userinfromation[2];
                string Permissions = userinfromation[3];
                string ExpirationTime = userinfromation[4];
                string Role = userinfromation[5];
                int LoginNum = int.Parse(userinfromation[6]);
                // Roles "5" and "6" are refused offline. Online, LoginComplete starts the
                // heartbeat for exactly these roles.
                if (Role == "5" || Role == "6")
                {
                    UguiMessageBox.Show("Message", "Error, please try again");
                    return;
                }
                // Compares against the lowercased MD5 of the typed password, the same form
                // SubmitLogin sends to the server.
                if (UserPassword == GlobalClass.MD5Encrypt(Password).ToLower())
                {
                    if (ExpirationTime != string.Empty)
                    {
                        // An expiration stored as a date only parses to midnight of that day.
                        // Because the check is strictly earlier-than against today's date, login
                        // is refused on the expiration day itself. A malformed value makes
                        // DateTime.Parse throw.
                        DateTime dateTime = DateTime.Parse(ExpirationTime);
                        if (System.DateTime.Now.Date < dateTime)
                        {
                            // Remember-me is saved only after the password and expiration checks
                            // pass, and before the offline-count check.
                            if (LoginWindows.transform.Find("RememberPwd").GetComponent<Toggle>().isOn)
                            {
                                DataHelper.SetLoginUser(UserName, GlobalClass.EncryptDES(Password, "12345678"));
                            }
                            else
                            {
                                DataHelper.SetLoginUser(string.Empty, string.Empty);
                            }
                            // The count is compared before it is incremented. With the default
                            // limit of 3, logins succeed while the stored count is 0, 1 or 2. The
                            // next online login writes "0" again through SetUserInformation.
                            if (LoginNum < GetOfflineLoginSum(Permissions))
                            {
                                DataHelper.SetOfflineNum(UserName, (LoginNum + 1).ToString());
                                //启用数据缓存
                                UserDataHelper.ExpirationTime = dateTime;
                                UserDataHelper.User_Name = UserName;
                                UserDataHelper.Brand = Brand;
                                UserDataHelper.Brand_Name = Brand_Name;
                                UserDataHelper.Permissions = Permissions;
                                UserDataHelper.Role = Role;
                                // Offline login sets Loginway to "0", while LoginComplete sets
                                // "1". PeopleName, PhoneNumber and Sex are not filled on this
                                // path.
                                UserDataHelper.Loginway = "0";
                                // Loads the scene directly. This skips the
                                // FileDownloaded.TestingFiles step that the online path goes
                                // through.
                                SceneManager.LoadScene("PeiZhuan");
                            }
                            else
                            {
                                UguiMessageBox.Show("Message", "You have logged in many times offline. Please log in online to verify information.");
                            }
                        }
                        else
                        {
                            UguiMessageBox.Show("Message", "This account has expired. Please change it.");
                        }
                    }
                    else
                    {
                        UguiMessageBox.Show("Message", "Local records expire, please log on Online");
                    }
                }
                else
                {
                    UguiMessageBox.Show("Message", "The password is incorrectn. \n(If the password has been changed, please log in online.)");
                }
            }
            else
            {
                UguiMessageBox.Show("Message", "First login, please connect to the network");
            }
        }
    }

    //登陆请求回调(完成)
    void LoginComplete()
    {
        try
        {
            //是否记住密码
            if (LoginWindows.transform.Find("RememberPwd").GetComponent<Toggle>().isOn)
            {
                DataHelper.SetLoginUser(UserName, GlobalClass.EncryptDES(Password, "12345678"));
            }
            else
            {
                DataHelper.SetLoginUser(string.Empty, string.Empty);
            }

            //启用数据缓存
            UserDataHelper.ExpirationTime = DateTime.Parse(LoginResults[6]);
            UserDataHelper.User_Name = UserName;
            UserDataHelper.Brand = LoginResults[1];
            UserDataHelper.Brand_Name = LoginResults[5];
            UserDataHelper.PeopleName = LoginResults[2];
            UserDataHelper.PhoneNumber = LoginResults[3];
            UserDataHelper.Sex = LoginResults[4];
            UserDataHelper.Loginway = "1";
            UserDataHelper.Permissions = LoginResults[7];
            UserDataHelper.Role = LoginResults[8];
            HeartBeatController.LoginDeviceId = LoginResults[10];

            // Field 11 is optional. The empty catch lets an 11-field reply finish login with
            // FileDownloaded.DownLoadSize left unchanged.
            try
            {
                FileDownloaded.DownLoadSize = LoginResults[11];
            }
            catch { }

            UserDataHelper.CreatUserSceneDataBase();
            // The heartbeat for roles "5" and "6" starts only after LoginDeviceId has been set
            // from field 10 above.
            if (UserDataHelper.Role == "5" || UserDataHelper.Role == "6")
                HeartBeatController.Init.StartHeartBeat();
            //进入下一个场景前先缓存数据
            DataHelper.SetUserInformation(UserName, GlobalClass.MD5Encrypt(Password), LoginResults[1], LoginResults[5], LoginResults[7], LoginResults[6], LoginResults[8], "0");
            // The online path does not load a scene here. Control passes to
            // FileDownloaded.Init.TestingFiles with field 9.
            FileDownloaded.Init.TestingFiles(LoginResults[9]);
        }
        catch
        {
            UguiMessageBox.Show("Message", "Data structure is abnormal. Please uninstall the software completely and reinstall it.");
        }
    }

    //获取场景点击请求
    private void GetSceneClick()
    {
        WWWForm Form = new WWWForm();
        Form.AddField("a", "sceneuse");
        WWW www = new WWW(GlobalClass.NetworkApi, Form);
        UguiWaitingBox.Show("Get data...", www, SceneClickCallBack);
    }

    //获取场景点击请求回调(完成)
    private void SceneClickCallBack(WWW WWWResult)
    {
        UguiWaitingBox.Close();
        if (string.IsNullOrEmpty(WWWResult.error))
        {
            //缓存服务器场景点击数
            XmlDocument xmlDoc = new XmlDocument();
            // A null XmlResolver stops XmlDocument from fetching external DTDs or entities named
            // in the reply.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(WWWResult.text);
            XmlNodeList xmlList = xmlDoc.SelectSingleNode("note").ChildNodes;
            Hashtable Temptable = new Hashtable();
            foreach (XmlNode node in xmlList)
            {
                Temptable.Add(node.Attributes["id"].Value, node.Attributes["usenum"].Value);
            }
            GlobalClass.SceneClicks = Temptable;
        }
        else
        {
            // If the local table is null, SceneClicks keeps its previous value and login still
            // continues.
            DataTable dataTable = DataHelper.GetSceneClick();
            //无网情况下使用离线数据
            if (dataTable != null)
            {
                Hashtable hashtable = new Hashtable();
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    hashtable.Add(dataTable.Rows[i]["id"].ToString(), dataTable.Rows[i]["scene_clicksum"].ToString());
                }
                GlobalClass.SceneClicks = hashtable;
            }
        }
        LoginComplete();
    }

    //选择国家码
    public void SelectCoutryCode()
    {
        CoutryCodeController.OpenCoutryCode(RegistWindows.transform.FindChild("CoutryCode/Text").GetComponent<Text>(), true);
    }

    //注册界面确定按钮
    public void RegistSumbit_Click()
    {
        string UserName = RegistWindows.transform.Find("UserNameInputField").GetComponent<InputField>().text.ToLower();
        string Password = RegistWindows.transform.Find("PassWordInputField").GetComponent<InputField>().text;
        string PeopleName = RegistWindows.transform.Find("PeopleNameInputField").GetComponent<InputField>().text;
        string sex = string.Empty;
        if (RegistWindows.transform.Find("Sex/Man").GetComponent<Toggle>().isOn)
        {
            sex = "Man";
        }
        // If both toggles are on, "Woman" wins because it is checked second. If neither is on, sex
        // stays empty.
        if (RegistWindows.transform.Find("Sex/Woman").GetComponent<Toggle>().isOn)
        {
            sex = "Woman";
        }
        string SecondPassword = RegistWindows.transform.Find("SecondPassWordInputField").GetComponent<InputField>().text;
        // Takes the text after the first '+', so "+44" gives "44". A label without '+' makes index
        // 1 throw IndexOutOfRangeException before any validation runs.
        string CoutryCode = RegistWindows.transform.FindChild("CoutryCode/Text").GetComponent<Text>().text.Split('+')[1];
        string PhoneNumber = RegistWindows.transform.Find("PhoneNumInputField").GetComponent<InputField>().text;
        string invitecode = RegistWindows.transform.Find("InviteCodeInputField").GetComponent<InputField>().text;
        string VerificationCode = RegistWindows.transform.Find("VerificationCodeInputField").GetComponent<InputField>().text;
        if (UserName != string.Empty)
        {
            if (SelectRole != string.Empty)
            {
                if (Password != string.Empty)
                {
                    if (SecondPassword != string.Empty)
                    {
                        if (Password == SecondPassword)
                        {
                            if (PhoneNumber != string.Empty)
                            {
                                if (VerificationCode != string.Empty)
                                {
                                    if (VerificationCodeID != string.Empty)
                                    {
                                        //上传注册信息
                                        SumbitRegistInfromation(UserName, PeopleName, sex, SelectRole, Password, CoutryCode, PhoneNumber, invitecode, VerificationCode);
                                    }
                                    else
                                    {
                                        UguiMessageBox.Show("Message", "Please get the verification code first");
                                    }
                                }
                                else
                                {
                                    UguiMessageBox.Show("Message", "Please input the verification code");
                                }
                            }
                            else
                            {
                                UguiMessageBox.Show("Message", "Please input your cell phone number");
                            }
                        }
                        else
                        {
                            UguiMessageBox.Show("Message", "The two password input is inconsistent");
                        }
                    }
                    else
                    {
                        UguiMessageBox.Show("Message", "Please input the confirmation password");
                    }
                }
                else
                {
                    UguiMessageBox.Show("Message", "Please input a password");
                }
            }
            else
            {
                UguiMessageBox.Show("Message", "Please select a role");
            }
        }
        else
        {
            UguiMessageBox.Show("Message", "Please input your account number");
        }
    }

    //提交注册信息
    void SumbitRegistInfromation(string UserName, string PeopleName, string sex, string Type, string Password, string CoutryCode, string PhoneNumber, string invitecode, string verificationcode)
    {
        WWWForm Form = new WWWForm();
        Form.AddField("a", "m_reg");
        Form.AddField("name", UserName);
        Form.AddField("nickname", PeopleName);
        Form.AddField("xingbie", sex);
        Form.AddField("coutrycode", CoutryCode);
        Form.AddField("tel", PhoneNumber);
        Form.AddField("password", Password);
        Form.AddField("type", Type);
        Form.AddField("InviteCode", invitecode);
        Form.AddField("VerificationCode", verificationcode);
        Form.AddField("VerificationId", VerificationCodeID);
        NetworkObject = new WWW(GlobalClass.NetworkApi, Form);
        UguiWaitingBox.Show("In submission...", NetworkObject, delegate (WWW WWWResult)
        {
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(WWWResult.error))
            {
                string[] Tempresult = WWWResult.text.Split('*');
                switch (Tempresult[0])
                {
                    // On status "1", closing the message runs RegistCanel_Click, which clears the
                    // form and returns to the login window.
                    case "1":
                        UguiMessageBox.Show("Message", Tempresult[1], UguiMessageButtonStyle.Ok, delegate (UguiMessageButton Ubtn)
                        {
                            RegistCanel_Click();
                        });
                        break;
                    case "-1":
                        UguiMessageBox.Show("Message", Tempresult[1]);
                        break;
                    default:
                        UguiMessageBox.Show("Message", "System error, please contact the software administrator");
                        break;
                }
            }
            else
            {
                UguiMessageBox.Show("Message", "Registration failure, network exception");
            }
        });
    }

    //获取验证码按钮回调
    public void GetVerificationCode_Click(Button Btn)
    {
        if (Btn.transform.parent.parent.name == "RegistWindows")
        {
            string CoutryCode = RegistWindows.transform.FindChild("CoutryCode/Text").GetComponent<Text>().text.Split('+')[1];
            string PhoneNumber = RegistWindows.transform.Find("PhoneNumInputField").GetComponent<InputField>().text;
            if (CoutryCode != string.Empty)
            {
                if (PhoneNumber != string.Empty)
                {
                    // VerificationCodeID is cleared before each request, so an older id cannot be
                    // submitted once a new code is requested.
                    VerificationCodeID = string.Empty;
                    ImageCodeView.Show(CoutryCode, PhoneNumber, delegate (string Result)
                    {
                        VerificationCodeID = Result;
                        // The coroutine is started by its name string, so a rename breaks it
                        // without a compile error. The timer starts only after ImageCodeView
                        // returns a result.
                        StartCoroutine("IVerificationCodeTimer", Btn);
                    });
                }
                else
                {
                    UguiMessageBox.Show("Message", "Please input the cell phone number");
                }
            }
            else
            {
                UguiMessageBox.Show("Message", "Please select country code");
            }
        }
        else
        {
            string Username = ChangePasswordWindows.transform.Find("Content/ByPhone/UserName").GetComponent<InputField>().text;
            if (Username != string.Empty)
            {
                VerificationCodeID = string.Empty;
                ImageCodeView.Show(Username, delegate (string Result)
                {
                    VerificationCodeID = Result;
                    StartCoroutine("IVerificationCodeTimer", Btn);
                });

            }
            else
            {
                UguiMessageBox.Show("Message", "Please input the account number");
            }
        }
    }

    //获取验证码超时计时
    IEnumerator IVerificationCodeTimer(Button Btn)
    {
        Btn.interactable = false;
        WaitVerificationCodeTime = 60;
        Text Label = Btn.transform.Find("Text").GetComponent<Text>();
        string LastText = "S";
        while (WaitVerificationCodeTime > 0)
        {
            Label.text = WaitVerificationCodeTime.ToString() + LastText;
            yield return new WaitForSeconds(1);
            WaitVerificationCodeTime--;
        }
        Label.text = "Get\nverification\ncode";
        Btn.interactable = true;
    }

    //修改密码按钮回调
    public void ChangePassword_Click()
    {
        LoginWindows.SetActive(false);
        ChangePasswordWindows.SetActive(true);
        ChangePasswordWindows.transform.Find("Type/ByPassWord").GetComponent<Toggle>().isOn = true;
    }

    //选择修改类型回调
    public void ChangeType(Toggle Tog)
    {
        if (Tog.isOn)
        {
            Tog.interactable = false;
            switch (Tog.name)
            {
                case "ByPassWord":
                    ChangePasswordWindows.transform.Find("Content/ByPassWord").gameObject.SetActive(true);
                    ChangePasswordWindows.transform.Find("Content/ByPhone").gameObject.SetActive(false);
                    ChangePasswordWindows.transform.Find("Content/ByPassWord/UserName").GetComponent<InputField>().text = string.Empty;
                    ChangePasswordWindows.transform.Find("Content/ByPassWord/OldPassWord").GetComponent<InputField>().text = string.Empty;
                    ChangePasswordWindows.transform.Find("Content/ByPassWord/NewPassWord").GetComponent<InputField>().text = string.Empty;
                    ChangePasswordWindows.transform.Find("Content/ByPassWord/SNewPassWord").GetComponent<InputField>().text = string.Empty;
                    break;
                case "ByPhone":
                    ChangePasswordWindows.transform.Find("Content/ByPassWord").gameObject.SetActive(false);
                    ChangePasswordWindows.transform.Find("Content/ByPhone").gameObject.SetActive(true);
                    ChangePasswordWindows.transform.Find("Content/ByPhone/UserName").GetComponent<InputField>().text = string.Empty;
                    ChangePasswordWindows.transform.Find("Content/ByPhone/VerificationCodeInputField").GetComponent<InputField>().text = string.Empty;
                    ChangePasswordWindows.transform.Find("Content/ByPhone/NewPassWord").GetComponent<InputField>().text = string.Empty;
                    ChangePasswordWindows.transform.Find("Content/ByPhone/SNewPassWord").GetComponent<InputField>().text = string.Empty;
                    break;
            }
        }
        else
        {
            Tog.interactable = true;
        }
    }

    //重置密码界面取消按钮
    public void ChangePasswordCanel_Click()
    {
        LoginWindows.SetActive(true);
        ChangePasswordWindows.SetActive(false);
        if (ChangePasswordWindows.transform.Find("Content/ByPassWord").gameObject.activeSelf)
        {
            ChangePasswordWindows.transform.Find("Content/ByPassWord/UserName").GetComponent<InputField>().text = string.Empty;
            ChangePasswordWindows.transform.Find("Content/ByPassWord/OldPassWord").GetComponent<InputField>().text = string.Empty;
            ChangePasswordWindows.transform.Find("Content/ByPassWord/NewPassWord").GetComponent<InputField>().text = string.Empty;
            ChangePasswordWindows.transform.Find("Content/ByPassWord/SNewPassWord").GetComponent<InputField>().text = string.Empty;
        }
        else if (ChangePasswordWindows.transform.Find("Content/ByPhone").gameObject.activeSelf)
        {
            ChangePasswordWindows.transform.Find("Content/ByPhone/UserName").GetComponent<InputField>().text = string.Empty;
            ChangePasswordWindows.transform.Find("Content/ByPhone/VerificationCodeInputField").GetComponent<InputField>().text = string.Empty;
            ChangePasswordWindows.transform.Find("Content/ByPhone/NewPassWord").GetComponent<InputField>().text = string.Empty;
            ChangePasswordWindows.transform.Find("Content/ByPhone/SNewPassWord").GetComponent<InputField>().text = string.Empty;
        }
    }

    //重置界面确定按钮回调
    public void ChangePasswordSumbit_Click()
    {
        if (ChangePasswordWindows.transform.Find("Content/ByPassWord").gameObject.activeSelf)
        {
            string UserName = ChangePasswordWindows.transform.Find("Content/ByPassWord/UserName").GetComponent<InputField>().text.ToLower();
            string Oldpassword = ChangePasswordWindows.transform.Find("Content/ByPassWord/OldPassWord").GetComponent<InputField>().text;
            string NewPassword = ChangePasswordWindows.transform.Find("Content/ByPassWord/NewPassWord").GetComponent<InputField>().text;
            string SNewPassword = ChangePasswordWindows.transform.Find("Content/ByPassWord/SNewPassWord").GetComponent<InputField>().text;
            if (UserName != string.Empty)
            {
                if (Oldpassword != string.Empty)
                {
                    if (NewPassword != string.Empty)
                    {
                        if (SNewPassword != string.Empty)
                        {
                            if (NewPassword == SNewPassword)
                            {
                                ChangePassWordByOldPasswordNetWork(UserName, Oldpassword, NewPassword);
                            }
                            else
                            {
                                UguiMessageBox.Show("Message", "The two input of the new password is inconsistent");
                            }
                        }
                        else
                        {
                            UguiMessageBox.Show("Message", "Please input the confirmation new password");
                        }
                    }
                    else
                    {
                        UguiMessageBox.Show("Message", "Please input the new password");
                    }
                }
                else
                {
                    UguiMessageBox.Show("Message", "Please input the original password");

                }
            }
            else
            {
                UguiMessageBox.Show("Message", "Please input the account number");
            }
        }
        else if (ChangePasswordWindows.transform.Find("Content/ByPhone").gameObject.activeSelf)
        {
            string UserName = ChangePasswordWindows.transform.Find("Content/ByPhone/UserName").GetComponent<InputField>().text.ToLower();
            string VerificationCode = ChangePasswordWindows.transform.Find("Content/ByPhone/VerificationCodeInputField").GetComponent<InputField>().text;
            string NewPassword = ChangePasswordWindows.transform.Find("Content/ByPhone/NewPassWord").GetComponent<InputField>().text;
            string SNewPassword = ChangePasswordWindows.transform.Find("Content/ByPhone/SNewPassWord").GetComponent<InputField>().text;
            if (UserName != string.Empty)
            {
                if (VerificationCode != string.Empty)
                {
                    if (NewPassword != string.Empty)
                    {
                        if (SNewPassword != string.Empty)
                        {
                            if (NewPassword == SNewPassword)
                            {
                                if (VerificationCodeID != string.Empty)
                                {
                                    //上传数据
                                    ChangePassWordByPhoneNetWork(UserName, VerificationCode, VerificationCodeID, NewPassword);
                                }
                                else
                                {
                                    UguiMessageBox.Show("Message", "Please get the verification code first");
                                }
                            }
                            else
                            {
                                UguiMessageBox.Show("Message", "The two input of the new password is inconsistent");
                            }
                        }
                        else
                        {
                            UguiMessageBox.Show("Message", "Please input the confirmation new password");
                        }
                    }
                    else
                    {
                        UguiMessageBox.Show("Message", "Please input the new password");
                    }
                }
                else
                {
                    UguiMessageBox.Show("Message", "Please input the verification code");
                }
            }
            else
            {
                UguiMessageBox.Show("Message", "Please input the account number");
            }
        }
    }

    //用原密码修改密码
    void ChangePassWordByOldPasswordNetWork(string user_name, string old_password, string new_password)
    {
        WWWForm Form = new WWWForm();
        Form.AddField("a", "modify");
        Form.AddField("name", user_name);
        Form.AddField("oldpassword", old_password);
        Form.AddField("newpassword", new_password);
        NetworkObject = new WWW(GlobalClass.NetworkApi, Form);
        UguiWaitingBox.Show("Waiting...", NetworkObject, delegate (WWW WWWResult)
        {
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(WWWResult.error))
            {
                string[] Tempresult = WWWResult.text.Split('*');
                switch (Tempresult[0])
                {
                    case "1":
                        UguiMessageBox.Show("Message", Tempresult[1], UguiMessageButtonStyle.Ok, delegate (UguiMessageButton Mbtn)
                        {
                            ChangePasswordCanel_Click();
                        });
                        break;
                    case "-1":
                        UguiMessageBox.Show("Message", Tempresult[1]);
                        break;
                }
            }
            else
            {
                UguiMessageBox.Show("Message", "Network error. Please try again");
            }
        });
    }

    //用手机修改密码
    void ChangePassWordByPhoneNetWork(string user_name, string verification_code, string verification_codeid, string new_password)
    {
        WWWForm Form = new WWWForm();
        Form.AddField("a", "modifypassword");
        Form.AddField("name", user_name);
        Form.AddField("VerificationCode", verification_code);
        Form.AddField("VerificationId", verification_codeid);
        Form.AddField("newpassword", new_password);
        NetworkObject = new WWW(GlobalClass.NetworkApi, Form);
        UguiWaitingBox.Show("Waiting...", NetworkObject, delegate (WWW WWWResult)
        {
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(WWWResult.error))
            {
                string[] Tempresult = WWWResult.text.Split('*');
                switch (Tempresult[0])
                {
                    case "1":
                        UguiMessageBox.Show("Message", Tempresult[1], UguiMessageButtonStyle.Ok, delegate (UguiMessageButton Mbtn)
                        {
                            ChangePasswordCanel_Click();
                        });
                        break;
                    case "-1":
                        UguiMessageBox.Show("Message", Tempresult[1]);
                        break;
                }
            }
            else
            {
                UguiMessageBox.Show("Message", "Network error. Please try again");
            }
        });
    }

    //打开帮助界面
    public void Help_Click(Button Btn)
    {
        HelpController.HelpShowLocal(Btn.name);
    }
}
