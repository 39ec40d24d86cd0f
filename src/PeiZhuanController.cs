using UnityEngine;

/// <summary>
/// 配砖场景：持有当前加载的场景资源包
/// </summary>
public class PeiZhuanController : MonoBehaviour
{
    public static AssetBundle SceneTemp;
}
