using System.IO;
using System.Collections;
using UnityEngine.Networking;
using UnityEngine;
/// <summary>
/// Created as its own GameObject so FileDownloaded can run downloads through it.
/// SecondDownLoadLength collects the bytes received, which NetSpeed reads and resets each second.
/// </summary>
public class FileDownloader : MonoBehaviour
{
    public int SecondDownLoadLength = 0;

    public static FileDownloader Init()
    {
        GameObject GOBJ = new GameObject("FileDownloader");
        GOBJ.AddComponent<FileDownloader>();
        return GOBJ.GetComponent<FileDownloader>();
    }
    /// <summary>
    /// 下载动作
    /// </summary>
    /// <param name="url"></param>
    /// <param name="saveFile"></param>
    /// <param name="StartIndex"></param>
    /// <returns></returns>
    public IEnumerator DownFileStart(string url, string saveFile, int StartIndex = 0)
    {
        Debug.Log(url + "\n" + saveFile);
        UnityWebRequest www = new UnityWebRequest(url, UnityWebRequest.kHttpVerbGET);
        www.chunkedTransfer = true;
        www.disposeDownloadHandlerOnDispose = true;
        // Each request asks for the file from StartIndex onward. Data is appended to the .temp
        // file, which becomes the real file only after a 200 or 206 response.
        www.SetRequestHeader("Range", "bytes = " + StartIndex + "-");
        //下载相关信息
        string TempFilePath = saveFile + ".temp";
        string CompleteFilePath = saveFile;
        // A request from the start sends the whole file, so a temp file left by an earlier attempt
        // is dropped first.
        if (StartIndex == 0 && File.Exists(TempFilePath)) File.Delete(TempFilePath);

        //分段传输信息
        MyDownloadHandler _downloadHandler = new MyDownloadHandler(TempFilePath, this);
        www.downloadHandler = _downloadHandler;

        yield return www.Send();
        // CompleteContent closes the temp file only when all data arrived; a failed or aborted
        // request leaves it open.
        _downloadHandler.fs.Close();
        if (string.IsNullOrEmpty(www.error))
        {
            //请求成功
            long res_code = www.responseCode;
            switch (res_code)
            {
                case 200:
                case 206:
                    //判断文件是否下载成功
                    if (File.Exists(TempFilePath))
                    {
                        // The finished temp file replaces the old copy only on success. Any other
                        // result leaves the old file in place.
                        if (File.Exists(CompleteFilePath)) File.Delete(CompleteFilePath);
                        File.Move(TempFilePath, CompleteFilePath);
                    }
                    break;
                // When the range cannot be satisfied, any temp file is removed and an empty file
                // is written in its place, so the title still exists on disk.
                case 416:
                    //请求错误
                    if (File.Exists(TempFilePath)) File.Delete(TempFilePath);
                    string dirPath = GetDirectoryPath(saveFile);
                    if (!Directory.Exists(dirPath))
                        Directory.CreateDirectory(dirPath);
                    File.Create(saveFile).Dispose();
                    break;
                default:
                    break;
            }
            Debug.Log("ok" + _downloadHandler.ContentLength);
        }
        else
        {
            Debug.Log(www.responseCode + ":" + www.error);
        }
        www.Dispose();
    }

    /// <summary>
    /// 获取文件所在的文件夹路径
    /// </summary>
    /// <param name="filepath"></param>
    /// <returns></returns>
    public static string GetDirectoryPath(string filepath)
    {
        string[] filePathNode = filepath.Split('/');
        int LastIndex = filePathNode.Length - 1;
        string LastFileName = filePathNode[LastIndex];
        return filepath.Remove(filepath.Length - LastFileName.Length - 1);
    }
    /// <summary>
    /// Writes each received chunk straight to the temp file instead of holding the whole body in
    /// memory. It also adds the chunk size to the owner's per-second byte count.
    /// </summary>
    public class MyDownloadHandler : DownloadHandlerScript
    {
        public string TempFilePath;
        public int ContentLength;
        private int DownedLength;
        FileDownloader _FileDownloader;
        internal FileStream fs;
        public MyDownloadHandler(string FilePath, FileDownloader filedowner) : base(new byte[1024 * 512])
        {
            TempFilePath = FilePath;

            string FileDirectory = GetDirectoryPath(FilePath);
            if (!Directory.Exists(FileDirectory))
            {
                Directory.CreateDirectory(FileDirectory);
            }
            // Append mode keeps what the temp file already holds: the bytes before StartIndex.
            fs = new FileStream(FilePath, FileMode.Append, FileAccess.Write);
            _FileDownloader = filedowner;
        }

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            if (data == null || data.Length < 1)
            {
                Debug.Log("LoggingDownloadHandler :: ReceiveData - received a null/empty buffer");
                // Returning false tells the request to stop receiving data.
                return false;
            }

            fs.Write(data, 0, dataLength);
            _FileDownloader.SecondDownLoadLength += dataLength;
            DownedLength += dataLength;
            Debug.Log(string.Format("LoggingDownloadHandler :: ReceiveData - received {0} bytes", dataLength));
            return true;
        }

        protected override void CompleteContent()
        {
            fs.Close();
            fs.Dispose();
        }
        protected override void ReceiveContentLength(int contentLength)
        {
            ContentLength = contentLength;
        }

    }
}
