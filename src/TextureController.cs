/*
 * Holds the chosen tiling texture and its real size in millimetres, reachable through the static
 * UserTexture set in Awake.
 */
using UnityEngine;

/// <summary>
/// 当前选中的铺贴纹理及其尺寸（毫米）
/// </summary>
public class TextureController : MonoBehaviour
{
    public static TextureController UserTexture;
    public string SelectTextureName = string.Empty;
    public Texture2D SelectTexture;
    /// <summary>
    /// 纹理对应的实际尺寸（毫米）
    /// </summary>
    internal Vector2 SelectSize;

    void Awake()
    {
        UserTexture = this;
    }

    public void SetSelectTexture(Texture2D texture, int width, int height)
    {
        // The texture takes the current SelectTextureName, so set the name before calling.
        texture.name = SelectTextureName;
        SelectTexture = texture;
        SelectSize = new Vector2(width, height);
    }
}
