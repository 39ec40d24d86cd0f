/*
 * Checks whether the locally stored resource files match a server manifest, asks the user whether
 * to download, then fetches files and records scene rows in a local database. TestingFiles sets
 * the paths and starts ITestingFiles, which compares the local version with the given one, or
 * scans for missing files and scenes, and sets DownloadedState. Depending on the user's choice,
 * DownZipFile saves a fresh manifest to a temp path and calls DownFile, or DownFile runs directly
 * against the local manifest. IDownFile walks the manifest, downloads through a FileDownloader one
 * file at a time, inserts scene rows and deletes listed local files that no manifest title
 * matched. Update runs each frame, mirroring DownProgress onto the progress bar, starting and
 * stopping the per-second NetSpeed readout, and loading the next scene once the bar is full.
 */
using Destiny.Assist;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Linq;
using System.Collections;


/// <summary>
/// LoginWindow, DownLoadWindow and DownLoadProgress must be assigned in the inspector, because the
/// prompt flow and Update use them without null checks.
/// </summary>
public class FileDownloaded : MonoBehaviour
{
    /// <summary>
    /// OK is the zero value and ITestingFiles never assigns it. The result is OK only when the
    /// field already holds OK and the scan finds nothing missing. Update means the versions differ,
    /// Defect means the versions match but a file or scene is missing, and First means a needed
    /// local version file is absent.
    /// </summary>
    public enum State
    {
        OK,
        Update,
        Defect,
        First
    }

    /// <summary>
    /// Awake replaces the inspector value with Android, and GetPlatform turns it into the type
    /// string sent with the manifest request.
    /// </summary>
    public enum AppPlatform
    {
        Ios,
        Android,
        Windows
    }

    /// <summary>
    /// IDownFile and NeedDownFile read this to choose between full, update and repair behaviour, so
    /// ITestingFiles must set it before DownFile runs.
    /// </summary>
    [Tooltip("表示本地文件的状态，通过状态判断是否需要下载")]
    [Header("文件检测状态")]
    public State DownloadedState;
    [Header("登录窗体")]
    public GameObject LoginWindow;
    [Header("下载窗体")]
    public GameObject DownLoadWindow;

    /// <summary>
    /// Compared with the string GetLocalVersion builds by joining the manifest version and the
    /// personal version, e.g. "12" and "3" give "123", so a caller's value only matches when it is
    /// built the same way.
    /// </summary>
    [NonSerialized]
    public string NewVersion = string.Empty;


    /// <summary>
    /// Set by IDownFile and not reset anywhere in this class. Update does its work only while it is
    /// true.
    /// </summary>
    private bool IsDownStart = false;   //是否启动下载
    /// <summary>
    /// Equals the file node count plus the scene node count plus one; the extra step is IDownFile's
    /// final cleanup increment. For example, 10 files and 3 scenes give 14.
    /// </summary>
    private int DownMaxProgress = 0;    //下载文件的进度条最大值
    /// <summary>
    /// Incremented exactly once per file node, whether the file was downloaded or skipped, once per
    /// scene, and once after cleanup. It therefore reaches DownMaxProgress only when IDownFile
    /// finishes.
    /// </summary>
    private int DownProgress = 0;       //下载文件进度值

    public AppPlatform Platform = AppPlatform.Windows;

    /// <summary>
    /// Update copies the maximum and the current value into it each frame. When the two are equal
    /// and the maximum is nonzero, the scene changes.
    /// </summary>
    public ImageSlider DownLoadProgress;

    /// <summary>
    /// Status text overwritten by DownFile and IDownFile, and once a second by NetSpeed while files
    /// download.
    /// </summary>
    [NonSerialized]
    public string Message = string.Empty;   //提示文字
    /// <summary>
    /// Root for downloaded files, set by TestingFiles. Manifest titles are relative to it, and
    /// IsInsideFilePath checks every target against it.
    /// </summary>
    private string FilePath = string.Empty; //存储路径
    /// <summary>
    /// Bytes added by DownBigFile's read loop.
    /// </summary>
    private int SecondDownLoadLength = 0;  //一秒种下载的进度
    /// <summary>
    /// When not empty, this text is appended in parentheses to the first-download prompts. This
    /// class never assigns it.
    /// </summary>
    public static string DownLoadSize = string.Empty; //下载文件的大小

    /// <summary>
    /// IDownFile creates it through FileDownloader.Init, which adds a new GameObject on each call.
    /// NetSpeed reads its byte counter and then sets it to zero.
    /// </summary>
    FileDownloader fileDownloader = null;

    /// <summary>
    /// DownZipFile saves a freshly fetched manifest here. IDownFile moves it over ZipsPath for the
    /// Update and First states.
    /// </summary>
    string TempZipsPath = string.Empty;
    /// <summary>
    /// The manifest that the scan, the version lookup and the download loop read.
    /// </summary>
    string ZipsPath = string.Empty;
    /// <summary>
    /// IDownFile sets this to Start or Stop. Update turns Start into Playing after scheduling
    /// NetSpeed, and Stop into Default after cancelling it, so each schedule or cancel happens
    /// once.
    /// </summary>
    NetSpeedState netSpeedState = NetSpeedState.Default;
    /// <summary>
    /// Holds the first instance; the Awake of a later instance leaves it pointing at the earlier
    /// one.
    /// </summary>
    public static FileDownloaded Init;

    void Awake()
    {
        if (Init == null)
        {
            Init = this;
        }
        // Whatever was set in the inspector, the platform becomes Android before it is published
        // to GlobalClass.
        Platform = AppPlatform.Android;
        GlobalClass.App_Type = Platform;
        // Empties the temporary cache before any download check runs.
        CleanCache();

    }
    /// <summary>
    /// Default is the idle value that Update ignores. Playing means NetSpeed is currently
    /// scheduled.
    /// </summary>
    public enum NetSpeedState
    {
        Start,
        Stop,
        Playing,
        Default,
    }

    /// <summary>
    /// 返回当前是否已在下载数据
    /// </summary>
    /// <returns></returns>
    public bool GetDownState()
    {
        // This stays true after a download completes, because nothing resets IsDownStart.
        return IsDownStart;
    }

    /// <summary>
    /// 检测下载的必要文件是否存在，如不存在则下载
    /// </summary>
    /// <returns></returns>
    public void TestingFiles(string newVersion)
    {
        // These paths must be set before ITestingFiles runs, since GetLocalVersion, the scan and
        // IDownFile all read ZipsPath and FilePath.
        TempZipsPath = GlobalClass.GetBrand_TempPath() + "/zips.xml";
        ZipsPath = GlobalClass.GetBrand_FilePath() + "/zips.xml";
        FilePath = GlobalClass.GetApp_FilePath();
        NewVersion = newVersion;
        StartCoroutine(ITestingFiles());
    }

    /// <summary>
    /// Builds the type value for the manifest request form. An enum value outside the three cases
    /// gives an empty string.
    /// </summary>
    public string GetPlatform()
    {
        string PlatformName = string.Empty;
        switch (Platform)
        {
            case AppPlatform.Ios:
                PlatformName = "iphone";
                break;
            case AppPlatform.Android:
                PlatformName = "androidphone";
                break;
            case AppPlatform.Windows:
                PlatformName = "pc";
                break;
        }

        return PlatformName;
    }

    /// <summary>
    /// Sets DownloadedState, hides the login window and shows a prompt that matches the state and
    /// the network reachability. The OK state loads the next scene without a prompt.
    /// </summary>
    IEnumerator ITestingFiles()
    {
        string LocalVersion = string.Empty;
        // GetLocalVersion returns false when the local manifest is missing, or, for roles other
        // than "5", when the personal products file is missing. Both cases are treated as a first
        // download.
        if (GetLocalVersion(out LocalVersion))
        {
            // Equal versions still require a scan for missing files. Different versions are marked
            // Update without a scan.
            if (LocalVersion == NewVersion)
            {
                // The file and database scan runs on a worker thread, and the coroutine waits for
                // it to finish before reading DownloadedState.
                yield return new WaitForThreadedTask(() =>
                {
                    DataHelper DBHelper = new DataHelper();
                    // Keys are paths relative to FilePath with forward slashes, so they can be
                    // compared directly with manifest title attributes.
                    Dictionary<string, string> LocalFileList = GetLoaclFiles();

                    XmlDocument TempXDT = new XmlDocument();
                    TempXDT.XmlResolver = null;
                    TempXDT.Load(ZipsPath);
                    XmlNodeList FileNodes = TempXDT.SelectSingleNode("note").ChildNodes;
                    foreach (XmlNode node in FileNodes)
                    {
                        // The first missing file or scene marks Defect and ends the loop, so later
                        // entries are not checked.
                        if (node.Name == "xml")
                        {
                            if (LocalFileList.ContainsKey(node.Attributes["title"].Value) == false)
                            {
                                // For role "5", GetLoaclFiles leaves out the brand products menu
                                // and content files and this user's folder, so those titles are
                                // skipped here rather than counted as missing.
                                if (UserDataHelper.Role == "5")
                                {
                                    if (node.Attributes["title"].Value.Contains("user/" + UserDataHelper.User_Name)
                                        || node.Attributes["title"].Value == UserDataHelper.Brand + "/xml/products_menu.xml"
                                        || node.Attributes["title"].Value == UserDataHelper.Brand + "/xml/products_content.xml")
                                    {
                                        continue;
                                    }
                                }
                                DownloadedState = State.Defect;
                                UnityEngine.Debug.Log(node.Attributes["title"].Value);
                                break;
                            }
                        }
                        else if (node.Name == "scene")
                        {
                            // Scenes are checked by id in the local database rather than on disk.
                            if (DBHelper.ExistsScene(node.Attributes["id"].Value) == false)
                            {
                                DownloadedState = State.Defect;
                                break;
                            }
                        }
                    }
                    DBHelper.Close();
                }, System.Threading.ThreadPriority.Normal);
            }
            else
            {
                DownloadedState = State.Update;
            }
        }
        else
        {
            DownloadedState = State.First;
        }
        //打开文件下载
        LoginWindow.SetActive(false);
        // In every non-OK state, the Ok button starts downloading. Update and First fetch a fresh
        // manifest through DownZipFile, while Defect reuses the local manifest through DownFile.
        // With no network, Ok only shows the login window again.
        switch (DownloadedState)
        {
            case State.Update:
                switch (Application.internetReachability)
                {
                    case NetworkReachability.ReachableViaLocalAreaNetwork:
                        UguiMessageBox.Show("Message", "Detection of the update files available, whether you need to update?",
                                new string[] { "To update", "Skip" }, UguiMessageButtonStyle.OkAndCanel,
                                (UguiMessageButton Ubtn) =>
                                {
                                    switch (Ubtn)
                                    {
                                        case UguiMessageButton.Ok:
                                            DownZipFile();
                                            break;
                                        case UguiMessageButton.Canel:
                                            //关闭下载界面，跳转到配置界面
                                            SceneManager.LoadScene("PeiZhuan");
                                            break;
                                    }
                                });

                        break;
                    case NetworkReachability.ReachableViaCarrierDataNetwork:
                        UguiMessageBox.Show("Message", "Detection of the update files available, whether you need to update? \n(you are currently using a mobile network, may consume your traffic)",
                                new string[] { "To update", "Skip" }, UguiMessageButtonStyle.OkAndCanel,
                                (UguiMessageButton Ubtn) =>
                                {
                                    switch (Ubtn)
                                    {
                                        case UguiMessageButton.Ok:
                                            DownZipFile();
                                            break;
                                        case UguiMessageButton.Canel:
                                            //关闭下载界面，跳转到配置界面
                                            SceneManager.LoadScene("PeiZhuan");
                                            break;
                                    }
                                });

                        break;
                    case NetworkReachability.NotReachable:

                        // Ok here returns to the login window without retrying; Skip moves on to
                        // the next scene.
                        UguiMessageBox.Show("Message", "The available update files are detected, but the current network is unavailable. If you need to update, please open the network",
                                new string[] { "Back", "Skip" }, UguiMessageButtonStyle.OkAndCanel,
                                (UguiMessageButton Ubtn) =>
                                {
                                    switch (Ubtn)
                                    {
                                        case UguiMessageButton.Ok:
                                            LoginWindow.SetActive(true);
                                            break;
                                        case UguiMessageButton.Canel:
                                            SceneManager.LoadScene("PeiZhuan");
                                            break;
                                    }
                                });
                        break;
                }
                break;
            case State.OK: //直接跳转
                SceneManager.LoadScene("PeiZhuan");
                break;
            case State.Defect:
                switch (Application.internetReachability)
                {
                    case NetworkReachability.ReachableViaLocalAreaNetwork:
                        UguiMessageBox.Show("Message", "To detect the local file is not complete, whether you need to download?",
                                new string[] { "Download", "Skip" }, UguiMessageButtonStyle.OkAndCanel,
                                (UguiMessageButton Ubtn) =>
                                {
                                    switch (Ubtn)
                                    {
                                        case UguiMessageButton.Ok:
                                            DownFile();
                                            break;
                                        case UguiMessageButton.Canel:
                                            //关闭下载界面，跳转到配置界面
                                            SceneManager.LoadScene("PeiZhuan");
                                            break;
                                    }
                                });

                        break;
                    case NetworkReachability.ReachableViaCarrierDataNetwork:
                        UguiMessageBox.Show("Message", "To detect the local file is not complete, whether you need to download? \n(you are currently using a mobile network, may consume your traffic)",
                                new string[] { "Download", "Skip" }, UguiMessageButtonStyle.OkAndCanel,
                                (UguiMessageButton Ubtn) =>
                                {
                                    switch (Ubtn)
                                    {
                                        case UguiMessageButton.Ok:
                                            DownFile();
                                            break;
                                        case UguiMessageButton.Canel:
                                            //关闭下载界面，跳转到配置界面
                                            SceneManager.LoadScene("PeiZhuan");
                                            break;
                                    }
                                });

                        break;
                    case NetworkReachability.NotReachable:

                        UguiMessageBox.Show("Message", "The local file is detected incomplete, but the current network is unavailable. If you need to continue downloading, please open the network",
                                new string[] { "Back", "Skip" }, UguiMessageButtonStyle.OkAndCanel,
                                (UguiMessageButton Ubtn) =>
                                {
                                    switch (Ubtn)
                                    {
                                        case UguiMessageButton.Ok:
                                            LoginWindow.SetActive(true);
                                            break;
                                        case UguiMessageButton.Canel:
                                            SceneManager.LoadScene("PeiZhuan");
                                            break;
                                    }
                                });
                        break;
                }
                break;
            // A first download offers no skip: the second button returns to the login window
            // instead of loading the next scene.
            case State.First:  //第一次下载
                switch (Application.internetReachability)
                {
                    case NetworkReachability.ReachableViaLocalAreaNetwork:
                        UguiMessageBox.Show("Message", "Need to download the resource file, confirm the download?" + (string.IsNullOrEmpty(DownLoadSize) ? string.Empty : "\n(" + DownLoadSize + ")"),
                                new string[] { "Download", "Back" }, UguiMessageButtonStyle.OkAndCanel,
                                (UguiMessageButton Ubtn) =>
                                {
                                    switch (Ubtn)
                                    {
                                        case UguiMessageButton.Ok:
                                            DownZipFile();
                                            break;
                                        case UguiMessageButton.Canel:
                                            LoginWindow.SetActive(true);
                                            break;
                                    }
                                });
                        break;
                    case NetworkReachability.ReachableViaCarrierDataNetwork:
                        UguiMessageBox.Show("Message", "Need to download the resource file, confirm the download?\n(You are currently using a mobile network, which may consume your traffic)"
                                 + (string.IsNullOrEmpty(DownLoadSize) ? string.Empty : "\n(" + DownLoadSize + ")"),
                                 new string[] { "Download", "Back" }, UguiMessageButtonStyle.OkAndCanel,
                                (UguiMessageButton Ubtn) =>
                                {
                                    switch (Ubtn)
                                    {
                                        case UguiMessageButton.Ok:
                                            DownZipFile();
                                            break;
                                        case UguiMessageButton.Canel:
                                            LoginWindow.SetActive(true);
                                            break;
                                    }
                                });

                        break;
                    case NetworkReachability.NotReachable:

                        // There is only an Ok button here, and it returns to the login window.
                        UguiMessageBox.Show("Message", "The server data needs to be synchronized. The current network is unavailable. Please open the network.(Synchronization in Wifi environment is recommended)",
                                UguiMessageButtonStyle.Ok,
                                (UguiMessageButton Ubtn) =>
                                {
                                    LoginWindow.SetActive(true);
                                });
                        break;
                }

                break;
        }
    }

    /// <summary>
    /// Posts a form to GlobalClass.NetworkApi for the manifest and saves the response bytes to
    /// TempZipsPath. It then clears the scene rows and calls DownFile. On an error it offers a
    /// retry, which calls this method again.
    /// </summary>
    void DownZipFile()
    {
        // The VR button is hidden during the request. The second callback passed to
        // UguiWaitingBox.Show restores it, together with the login window.
        LoginController.Init.VRButton.SetActive(false);
        WWWForm XMLconfigPara = new WWWForm();
        XMLconfigPara.AddField("a", "rlistxml2");
        XMLconfigPara.AddField("brandid", UserDataHelper.Brand);
        XMLconfigPara.AddField("username", UserDataHelper.User_Name);
        XMLconfigPara.AddField("type", GetPlatform());
        XMLconfigPara.AddField("panoramic", "true");
        //判断为缩略图
        XMLconfigPara.AddField("layout", "1");
        XMLconfigPara.AddField("appversion", GlobalClass.AppVersion);
        WWW XMLconfigWWW = new WWW(GlobalClass.NetworkApi, XMLconfigPara);

        UguiWaitingBox.Show("Get configuration file...", XMLconfigWWW, (XMLconfigResult) =>
        {
            UguiWaitingBox.Close();
            if (string.IsNullOrEmpty(XMLconfigResult.error))
            {
                //如果临时文件存在，则先删除
                if (File.Exists(TempZipsPath)) File.Delete(TempZipsPath);
                //将临时文件保存在临时文件夹中
                FileStream XMLconfigFile = File.Create(TempZipsPath);
                // Writes the raw response bytes unchanged, so the temp manifest must be valid XML
                // for IDownFile to load it.
                XMLconfigFile.Write(XMLconfigResult.bytes, 0, XMLconfigResult.bytes.Length);
                XMLconfigFile.Close();
                // Scenes are cleared here and again in IDownFile, so the table is empty before
                // rows from the new manifest are inserted.
                DataHelper.DeleteAllScene();
                DownFile();
            }
            else
            {
                UguiMessageBox.Show("Message", "Gets the configuration file failed, whether you need to try again?",
                      UguiMessageButtonStyle.OkAndCanel,
                     (UguiMessageButton Ubtn) =>
                     {
                         switch (Ubtn)
                         {
                             case UguiMessageButton.Ok:
                                 DownZipFile();
                                 break;
                             case UguiMessageButton.Canel:
                                 //关闭下载界面，跳转到配置界面
                                 SceneManager.LoadScene("PeiZhuan");
                                 break;
                         }
                     });
            }
        }, () =>
        {
            LoginController.Init.VRButton.SetActive(GlobalClass.IsEnableVR());
            LoginWindow.SetActive(true);
        });
    }

    /// <summary>
    /// Keeps the screen awake and the app running in the background during the download. Update
    /// restores both settings once progress is full.
    /// </summary>
    void DownFile()
    {
        Message = "Initialization";
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        SetNoBackupFlag(Application.persistentDataPath);
        Application.runInBackground = true;
        DownLoadWindow.SetActive(true);
        StartCoroutine(IDownFile());
    }

    /// <summary>
    /// 下载数据源，并替换更新本地文件
    /// </summary>
    /// <returns></returns>
    IEnumerator IDownFile()
    {
        // Setting this lets Update start driving the progress bar and the speed readout.
        IsDownStart = true;
        // This snapshot is taken before any download, so files fetched below are not in it.
        // Cleanup at the end later uses it as the list of deletion candidates.
        Dictionary<string, string> LocalFileList = GetLoaclFiles();   //本地文件列表
        Dictionary<string, string> LocalFileVersionList = null;       //版本文件列表
        //先清除数据库中所有的信息
        DataHelper.DeleteAllScene();
        DataHelper DBHelper = new DataHelper();

        Dictionary<string, string> DownFiles = new Dictionary<string, string>();
        // Only Update and First have a fresh manifest in TempZipsPath. Versions are read from the
        // old manifest before it is replaced, so Update can compare old and new. For Defect the
        // version list stays null, and its only read is guarded by the Update check.
        if (DownloadedState == State.Update || DownloadedState == State.First)
        {
            //如果是更新文件，则获取本地文件版本列表
            LocalFileVersionList = GetLocalFilesVersion();

            //并将新的版本文件替换旧文件
            if (File.Exists(ZipsPath)) File.Delete(ZipsPath);
            // File.Move throws if TempZipsPath does not exist, so DownZipFile must have saved the
            // manifest first.
            File.Move(TempZipsPath, ZipsPath);
        }

        XmlDocument XDT = new XmlDocument();
        XDT.XmlResolver = null;
        XDT.Load(ZipsPath);
        XmlNodeList DownFileNodes = XDT.SelectNodes("note/xml");    //下载文件节点
        XmlNodeList SceneNodes = XDT.SelectNodes("note/scene");     //场景节点
        // One step per file node, one per scene node, and one for the final cleanup.
        DownMaxProgress = DownFileNodes.Count + SceneNodes.Count + 1;
        Message = "TileWorld is trying to load";
        //启动网络速度统计
        netSpeedState = NetSpeedState.Start;
        // Each run of IDownFile adds another FileDownloader GameObject.
        fileDownloader = FileDownloader.Init();
        for (int i = 0; i < DownFileNodes.Count; i++)
        {
            XmlNode node = DownFileNodes[i];
            string FileName = node.Attributes["title"].Value;
            // Titles that resolve outside FilePath, such as one starting with "../", count as done
            // and are never downloaded.
            if (!IsInsideFilePath(FilePath + "/" + FileName))
            {
                DownProgress++;
                continue;
            }
            // A title missing locally is downloaded, except that for role "5" NeedDownFile may
            // skip it. Downloaded titles are not added to DownFiles, but they are not in
            // LocalFileList either, so cleanup leaves them alone.
            if (LocalFileList.ContainsKey(FileName) == false)
            {
                if (UserDataHelper.Role == "5")
                {
                    if (!NeedDownFile(FileName))
                    {
                        DownProgress++;
                        continue;
                    }
                }
                string FileLocalPath = FilePath + "/" + FileName;
                // Yielding on the nested coroutine makes downloads run one at a time. A failed
                // download is only logged by DownFileStart, and the loop moves on.
                yield return StartCoroutine(fileDownloader.DownFileStart(node.Attributes["url"].Value, FileLocalPath));
            }
            else if (DownFiles.ContainsKey(FileName) == false)
            {
                // If this user's products_content.xml already exists locally, it is fetched again
                // on every run, regardless of version.
                if (FileName == "user/" + UserDataHelper.User_Name + "/products_content.xml")
                {
                    string FileLocalPath = FilePath + "/" + FileName;
                    yield return StartCoroutine(fileDownloader.DownFileStart(node.Attributes["url"].Value, FileLocalPath));
                }
                else
                {
                    //判断当前文件是否存在更新
                    if (DownloadedState == State.Update && LocalFileVersionList.ContainsKey(FileName)
                    && LocalFileVersionList[FileName] != node.Attributes["version"].Value)
                    {
                        // Applies to Update only: a file is downloaded again when the old manifest
                        // lists a different version. Titles absent from the old manifest keep
                        // their current local copy.
                        string FileLocalPath = FilePath + "/" + FileName;
                        //先删除旧的文件
                        try
                        {
                            // Deletion errors are ignored. After a successful download,
                            // DownFileStart deletes the target itself before moving its temp file
                            // into place.
                            File.Delete(FileLocalPath);
                        }
                        catch
                        {
                        }
                        yield return StartCoroutine(fileDownloader.DownFileStart(node.Attributes["url"].Value, FileLocalPath));
                    }
                }
                // Marks the title as still wanted so cleanup keeps it. A title repeated in the
                // manifest is handled only the first time and only counted afterwards.
                DownFiles.Add(FileName, string.Empty);
            }
            DownProgress++;
        }
        // Update sees this value and cancels the repeating NetSpeed call.
        netSpeedState = NetSpeedState.Stop;
        Message = "Updating database";
        //存储场景信息到本地数据库
        for (int i = 0; i < SceneNodes.Count; i++)
        {
            // InsertScene catches its own exceptions, so one malformed scene node does not stop
            // the remaining ones.
            InsertScene(DBHelper, SceneNodes[i]);
            DownProgress++;
        }
        DBHelper.Close();
        //遍历本地文件列表将其他无效文件全部删除
        foreach (var item in DownFiles.Keys)
        {
            if (LocalFileList.ContainsKey(item))
            {
                //删除不需要的资源文件,如果有需求可改为清空
                LocalFileList.Remove(item);
            }
        }
        //删除无效的文件
        if (LocalFileList.Count > 0)
        {
            // What is left in the list are local files that no manifest title matched. The values
            // are full disk paths.
            foreach (var item in LocalFileList.Keys)
            {
                string filePath = LocalFileList[item];
                //防止文件不存在抛出异常
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            LocalFileList.Clear();
        }
        // This final step brings DownProgress up to DownMaxProgress, which lets Update load the
        // next scene.
        DownProgress++;
    }

    /// <summary>
    /// 插入场景相关的信息
    /// </summary>
    void InsertScene(DataHelper DBHelper, XmlNode node)
    {
        // A missing attribute throws on .Value, and the scene is then skipped with a log line. The
        // exceptions are scene_vip, which defaults to "0" when absent, and an empty usenum, which
        // becomes "0".
        try
        {
            string id = node.Attributes["id"].Value;
            string name = node.Attributes["name"].Value;
            string src = node.Attributes["src"].Value;
            string version = node.Attributes["version"].Value;
            string text = node.Attributes["text"].Value;
            string FunctionSpace = node.Attributes["FunctionSpace"].Value;
            string SpaceStyle = node.Attributes["SpaceStyle"].Value;
            string ProductCate = node.Attributes["ProductCate"].Value;
            string url = node.Attributes["url"].Value;
            string title = node.Attributes["title"].Value;
            string istour = node.Attributes["istour"].Value;
            string usenum = node.Attributes["usenum"].Value == string.Empty ? "0" : node.Attributes["usenum"].Value;
            string area = node.Attributes["area"].Value;
            string layout = node.Attributes["layout"].Value;
            string scene_vip = node.Attributes["scene_vip"] == null ? "0" : node.Attributes["scene_vip"].Value;
            // The argument order differs from the order the attributes are read in: scene_vip is
            // passed before layout.
            DBHelper.InsertScene(id, name, src, version, text, FunctionSpace, SpaceStyle, ProductCate, url, title, istour, usenum, area, scene_vip, layout);
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
        }
    }
    /// <summary>
    /// 判断当前文件是否需要下载
    /// </summary>
    /// <param name="FileName"></param>
    /// <returns></returns>
    bool NeedDownFile(string FileName)
    {
        // Brand products files and this user's files are fetched only on a first download and only
        // when they are not already on disk. For example, a missing products_menu.xml during an
        // Update returns false. All other titles return true.
        string StandardFile = UserDataHelper.Brand + "/xml/products_menu.xml";
        string ProductFile = UserDataHelper.Brand + "/xml/products_content.xml";
        if (FileName == StandardFile ||
        FileName == ProductFile || FileName.Contains("user/" + UserDataHelper.User_Name))
        {
            if (DownloadedState == State.First
            && !File.Exists(FilePath + "/" + FileName))
            {
                return true;
            }
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// 统计当前的网速
    /// </summary>
    void NetSpeed()
    {
        // The counter holds about one second of bytes, so dividing by 1024 gives KB/s, and values
        // above 1024 KB/s are shown in MB/s. For example, 1,572,864 bytes give 1536 KB, which is
        // shown as 1.5 MB/s in green.
        float NetSpeedLength = fileDownloader.SecondDownLoadLength / 1024f;
        if (NetSpeedLength > 1024)
        {
            NetSpeedLength = NetSpeedLength / 1024f;
            Message = "TileWorld is trying to load,network speed【<color='#13FF00FF'>" + NetSpeedLength.ToString("0.0") + "MB/s</color>】";
        }
        else
        {
            // Colour bands: up to 100 KB/s is red, above 100 and below 500 is orange, and 500 and
            // above is green.
            if (NetSpeedLength <= 100)
            {
                Message = "TileWorld is trying to load,network speed【<color='red'>" + NetSpeedLength.ToString("0.0") + "KB/s</color>】";
            }
            if (NetSpeedLength > 100 && NetSpeedLength < 500)
            {
                Message = "TileWorld is trying to load,network speed【<color='#FF8300FF'>" + NetSpeedLength.ToString("0.0") + "KB/s</color>】";
            }
            else if (NetSpeedLength >= 500)
            {
                Message = "TileWorld is trying to load,network speed【<color='#13FF00FF'>" + NetSpeedLength.ToString("0.0") + "KB/s</color>】";
            }
        }
        //将统计的文件长度归0
        fileDownloader.SecondDownLoadLength = 0;
    }

    /// <summary>
    /// Runs every frame but does nothing until IsDownStart is set.
    /// </summary>
    void Update()
    {
        if (IsDownStart)
        {
            switch (netSpeedState)
            {
                case NetSpeedState.Start:
                    netSpeedState = NetSpeedState.Playing;
                    // The first run comes after one second, so the counter has collected a full
                    // second of bytes by then.
                    InvokeRepeating("NetSpeed", 1f, 1f);  //1.0秒后开始执行，每次重复执行间隔时间为 1.0 秒
                    break;
                case NetSpeedState.Stop:
                    CancelInvoke("NetSpeed");
                    netSpeedState = NetSpeedState.Default;
                    break;
            }
            if (DownLoadProgress.MaxValue != DownMaxProgress)
            {
                DownLoadProgress.MaxValue = DownMaxProgress;
            }
            DownLoadProgress.SliderValue = DownProgress;
            // When both values are still zero they are equal, so the nonzero check keeps the scene
            // from loading before IDownFile sets DownMaxProgress.
            if (DownLoadProgress.MaxValue == DownLoadProgress.SliderValue && DownLoadProgress.MaxValue != 0)
            {
                // Restores the sleep and background settings that DownFile changed.
                Screen.sleepTimeout = SleepTimeout.SystemSetting;
                Application.runInBackground = false;
                SceneManager.LoadScene("PeiZhuan");
            }
        }
    }

    /// <summary>
    /// 下载大文件
    /// </summary>
    /// <param name="uri">下载的URL</param>
    /// <param name="saveFile">保存路径和文件名</param>
    void DownBigFile(string uri, string saveFile)
    {
        // Downloads synchronously on the calling thread. It streams the response in 512 KB chunks
        // into a .tmp file and then moves it over the target. A response with no positive length
        // creates an empty file instead. Any exception is only logged.
        try
        {
            Debug.Log(uri + "\n" + saveFile);
            string tempSaveFile = saveFile + ".tmp"; //定义临时文件路径
            // The buffer is 524,288 bytes.
            int MaxBytes = 1024 * 512; //定义一次读取的最大字节为512Kb
            byte[] btContent = new byte[MaxBytes]; //定义byte数组为最大字节数
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Proxy = null;
            WebResponse response = request.GetResponse();
            if (response.ContentLength > 0)
            {
                Debug.Log(response.ContentLength);
                request.AddRange(0);
                //根据文件路径获取文件目录
                string DirectoryPath = GetDirectoryPath(saveFile);
                //判断目录是否存在
                if (!Directory.Exists(DirectoryPath))
                {
                    Directory.CreateDirectory(DirectoryPath); //路径不存则创建路径
                }
                Stream st = response.GetResponseStream();    //读
                int bwReadN = st.Read(btContent, 0, MaxBytes);    //读
                FileStream so = new FileStream(tempSaveFile, FileMode.Create);
                while (bwReadN > 0)
                {
                    so.Write(btContent, 0, bwReadN);
                    bwReadN = st.Read(btContent, 0, MaxBytes);
                    SecondDownLoadLength += bwReadN;
                }
                st.Close();
                so.Close();
                // The temp file replaces the target only after both streams are closed, so a
                // partial download never overwrites the existing file.
                if (File.Exists(tempSaveFile))
                {
                    if (File.Exists(saveFile)) //如果存则先删除文件
                        File.Delete(saveFile);
                    File.Move(tempSaveFile, saveFile); //移动文件保存到制定路径下
                }
            }
            else
            {
                string DirectoryPath = GetDirectoryPath(saveFile);
                //判断目录是否存在
                if (!Directory.Exists(DirectoryPath))
                {
                    //路径不存则创建路径,注意在这里我们为了解决安卓和ios平台找不到路径的问题，直接创建完整路径在创建文件
                    Directory.CreateDirectory(DirectoryPath);
                }
                // Dispose closes the handle straight away, so the empty file is not left open.
                File.Create(saveFile).Dispose();
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Message + "\n" + e.Data + "\n" + e.Source);
        }
    }
    void SetNoBackupFlag(string filePath)
    {
    }

    /// <summary>
    /// 判断文件路径是否位于存储目录之内
    /// </summary>
    private bool IsInsideFilePath(string fileLocalPath)
    {
        // The trailing slash on the root stops a sibling folder from matching: with a root of
        // "Files", the path "Files2/a" fails. GetFullPath resolves ".." segments before the
        // ordinal, case-sensitive prefix test.
        string root = Path.GetFullPath(FilePath + "/");
        string full = Path.GetFullPath(fileLocalPath);
        return full.StartsWith(root, StringComparison.Ordinal);
    }
    /// <summary>
    /// 获取文件所在的文件夹路径
    /// </summary>
    /// <param name="filepath"></param>
    /// <returns></returns>
    string GetDirectoryPath(string filepath)
    {
        // Returns the path without its last '/' segment.
        string[] filePathNode = filepath.Split('/');
        // For example, "a/b/c.xml" splits into three parts whose last part, "c.xml", has 5
        // characters, so Remove(9-5-1=3) gives "a/b". A path with no '/' gives an index of -1, and
        // Remove throws.
        int LastIndex = filePathNode.Length - 1;
        string LastFileName = filePathNode[LastIndex];
        return filepath.Remove(filepath.Length - LastFileName.Length - 1);
    }

    /// <summary>
    /// 获取本地文件版本号
    /// </summary>
    /// <returns></returns>
    private Dictionary<string, string> GetLocalFilesVersion()
    {
        // Reads the current manifest, not the freshly fetched one. Entries missing title or
        // version, or repeating a title, throw inside Add and are logged and skipped. A missing
        // manifest gives an empty map.
        if (File.Exists(ZipsPath))
        {
            Dictionary<string, string> LocalFileList = new Dictionary<string, string>();
            XmlDocument XDT = new XmlDocument();
            XDT.XmlResolver = null;
            XDT.Load(ZipsPath);
            XmlNodeList Nodes = XDT.SelectNodes("note/xml");
            foreach (XmlNode node in Nodes)
            {
                try
                {
                    LocalFileList.Add(node.Attributes["title"].Value, node.Attributes["version"].Value);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.Log("GetLocalFilesVersion:" + e.Message);
                }

            }
            return LocalFileList;
        }
        else
        {
            return new Dictionary<string, string>();
        }
    }
    /// <summary>
    /// 获取本地版本号
    /// </summary>
    /// <param name="version">输出版本号</param>
    /// <returns>文件是否存在</returns>
    bool GetLocalVersion(out string version)
    {
        // Returns true only when the manifest exists and, for roles other than "5", the personal
        // products file exists too. The version joins the two version attributes, with any missing
        // one contributing nothing. For example, "7" and "3" give "73".
        bool fileexists = false;
        string ManifestVersion = string.Empty;
        string PersonalVersion = string.Empty;
        if (File.Exists(ZipsPath))
        {
            XmlDocument XDT = new XmlDocument();
            XDT.XmlResolver = null;
            XDT.Load(ZipsPath);
            XmlNode Node = XDT.SelectSingleNode("note");
            ManifestVersion = Node.Attributes["version"] == null ? string.Empty : Node.Attributes["version"].Value;
            fileexists = true;
        }
        else
        {
            ManifestVersion = string.Empty;
            fileexists = false;
        }

        if (UserDataHelper.Role != "5")
        {
            string PersonFilePath = GlobalClass.GetUserProduct_Path() + "/products_content.xml";
            if (File.Exists(PersonFilePath))
            {
                XmlDocument XDT = new XmlDocument();
                XDT.XmlResolver = null;
                XDT.Load(PersonFilePath);
                XmlNode Node = XDT.SelectSingleNode("note");
                PersonalVersion = Node.Attributes["version"] == null ? string.Empty : Node.Attributes["version"].Value;
            }
            else
            {
                PersonalVersion = string.Empty;
                // A missing personal file counts as a first download even when the manifest
                // exists.
                fileexists = false;
            }
        }
        version = ManifestVersion + PersonalVersion;
        return fileexists;
    }
    /// <summary>
    /// 返回对应目录下文件列表
    /// 返回值为相对路径和磁盘路径
    /// </summary>
    Dictionary<string, string> GetLoaclFiles()
    {
        // Maps each path relative to FilePath, written with forward slashes, to its full disk
        // path. Files come from the brand folder and its subfolders, and from the top level of the
        // scene and help folders. The user's folder is added for roles other than "5".
        Dictionary<string, string> LocalFileList = new Dictionary<string, string>();

        string ProductFilePath = FilePath + "/" + UserDataHelper.Brand;
        string ScenePath = FilePath + "/scene";
        string UGUIPath = FilePath + "/help";
        string UserPath = FilePath + "/user/" + UserDataHelper.User_Name;
        //存储公共产品的资源文件
        if (Directory.Exists(ProductFilePath))
        {
            FileInfo[] FileList = new DirectoryInfo(ProductFilePath).GetFiles("*", SearchOption.AllDirectories);
            foreach (var item in FileList)
            {
                // For role "5", files with these names are left out at any depth, matching the
                // skips in ITestingFiles and NeedDownFile.
                if ((item.Name == "products_menu.xml" || item.Name == "products_content.xml")
                && UserDataHelper.Role == "5")
                {
                    continue;
                }
                // A file named zips.xml in the brand folder is left out, so IDownFile's cleanup
                // cannot delete it.
                if (item.Name != "zips.xml")
                {
                    // On Windows, "C:\d\brand\a.xml" becomes "C:/d/brand/a.xml", and with FilePath
                    // "C:/d" the key becomes "brand/a.xml". The prefix is removed only where it
                    // matches FilePath exactly.
                    string key = item.FullName.Replace("\\", "/").Replace(FilePath + "/", string.Empty);
                    LocalFileList.Add(key, item.FullName);
                }
            }
        }
        //存储场景资源文件
        if (Directory.Exists(ScenePath))
        {
            FileInfo[] FileList = new DirectoryInfo(ScenePath).GetFiles();
            foreach (var item in FileList)
            {
                // Scene folder files ending in .unity3d, .hx or .version are not listed, so
                // cleanup never deletes them. Scene presence is checked in the database instead.
                if (item.Extension != ".unity3d" && item.Extension != ".hx" && item.Extension != ".version")
                {
                    string key = item.FullName.Replace("\\", "/").Replace(FilePath + "/", string.Empty);
                    LocalFileList.Add(key, item.FullName);
                }
            }
        }
        //存储UGUI资源文件
        if (Directory.Exists(UGUIPath))
        {
            FileInfo[] FileList = new DirectoryInfo(UGUIPath).GetFiles();
            foreach (var item in FileList)
            {
                string key = item.FullName.Replace("\\", "/").Replace(FilePath + "/", string.Empty);
                LocalFileList.Add(key, item.FullName);
            }
        }
        if (UserDataHelper.Role != "5")
        {
            if (Directory.Exists(UserPath))
            {
                FileInfo[] FileList = new DirectoryInfo(UserPath).GetFiles();
                foreach (var item in FileList)
                {
                    string key = item.FullName.Replace("\\", "/").Replace(FilePath + "/", string.Empty);
                    LocalFileList.Add(key, item.FullName);
                }
            }
        }

        return LocalFileList;

    }

    /// <summary>
    /// 清除临时文件
    /// </summary>
    public void CleanCache()
    {
        // Deletes every file under temporaryCachePath, subfolders included, and ignores any file
        // that cannot be deleted. Folders are left in place.
        FileInfo[] FileList = new DirectoryInfo(Application.temporaryCachePath).GetFiles("*", SearchOption.AllDirectories);
        foreach (var item in FileList)
        {
            try
            {
                File.Delete(item.FullName);
            }
            catch
            {
            }
        }
    }
    /// <summary>
    /// 删除空文件夹
    /// </summary>
    /// <param name="path"></param>
    void DeleteEmptyDirectory(string path)
    {
        //循环所有子目录
        string[] dirs = Directory.GetDirectories(path);
        // Works depth-first: subfolders are handled before their parent, so a parent whose
        // subfolders were all removed can be deleted too.
        for (int i = 0; i < dirs.Length; i++)
        {
            //递归删除空文件夹
            DeleteEmptyDirectory(dirs[i]);
        }
        // A non-recursive Directory.Delete fails on a folder that is not empty, and that error is
        // swallowed, so only empty folders are removed.
        try
        {
            //删除这个文件夹   
            Directory.Delete(path);
        }
        catch
        {

        }
    }
}
