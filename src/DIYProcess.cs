/*
 * Keeps the last awakened instance in Init, along with the area the user picked last.
 * ChangeTexture puts TextureController.UserTexture's selected texture on that area's material and
 * sets its tiling.
 */
using UnityEngine;

/// <summary>
/// 把选中的纹理铺到房间中选中的区域
/// </summary>
public class DIYProcess : MonoBehaviour
{
    public static DIYProcess Init;
    private MeshRenderer SelectArea;

    void Awake()
    {
        Init = this;
    }

    /// <summary>
    /// 点击房间中的区域（带 MeshRenderer，localScale 为其宽高，单位米）
    /// </summary>
    public void SelectPavingArea(GameObject Area)
    {
        SelectArea = Area.GetComponent<MeshRenderer>();
    }

    public void ChangeTexture(string productType)
    {
        if (SelectArea == null)
        {
            UguiMessageBox.Show("Message", "Please select the area to be paved");
            return;
        }
        TextureController Tex = TextureController.UserTexture;
        if (Tex.SelectTexture == null)
        {
            return;
        }
        // Reading material gives this renderer its own material instance, so other objects sharing
        // the original are left unchanged.
        Material Mat = SelectArea.material;
        Mat.mainTexture = Tex.SelectTexture;
        // 普通砖按区域尺寸/砖尺寸平铺；背景墙、腰线整幅铺满
        Vector3 Size = SelectArea.transform.localScale * 1000;
        if (productType == "public" && Tex.SelectSize.x > 0 && Tex.SelectSize.y > 0)
        {
            Mat.mainTextureScale = new Vector2(Size.x / Tex.SelectSize.x, Size.y / Tex.SelectSize.y);
        }
        else
        {
            Mat.mainTextureScale = new Vector2(1, 1);
        }
    }
}
