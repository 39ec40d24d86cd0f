/*
 * Publishes the last awakened instance through the static CmbObject so other code can reach
 * IsChangedTexture.
 */
using UnityEngine;

/// <summary>
/// 组合铺贴：选中的纹理改变后需重新生成组合
/// </summary>
public class CombinationClass : MonoBehaviour
{
    public static CombinationClass CmbObject;
    public bool IsChangedTexture;

    void Awake()
    {
        CmbObject = this;
    }
}
