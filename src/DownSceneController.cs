/*
 * Keeps one instance alive across scene loads: any later copy destroys itself in Awake, and other
 * code reads IsStartDown through Init.
 */
using UnityEngine;

/// <summary>
/// 场景下载状态（跨场景保留，GlobalClass.ClearMemory 时销毁）
/// </summary>
public class DownSceneController : MonoBehaviour
{
    public static DownSceneController Init;
    /// <summary>
    /// 正在下载场景，DownLoadState 据此显示旋转图标
    /// </summary>
    public bool IsStartDown;

    void Awake()
    {
        if (Init != null && Init != this)
        {
            Destroy(gameObject);
            return;
        }
        Init = this;
        DontDestroyOnLoad(gameObject);
    }
}
