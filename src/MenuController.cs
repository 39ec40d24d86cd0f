/*
 * Main menu, reachable through the static Init field once Awake has run. It switches between the
 * product and paving windows and shows the man or woman icon. Opening the paving window also
 * selects the tree category of the product set in LoadProduct, found by its name among the tree
 * items.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 主菜单：产品页与配砖页切换，用户性别图标
/// </summary>
public class MenuController : MonoBehaviour
{
    public static MenuController Init;
    public Canvas UICanvas;
    public GameObject ProductWindow;
    public GameObject PeiZhuanWindow;
    /// <summary>
    /// 子对象 Man、Woman 为两个图标
    /// </summary>
    public Transform SexIcon;

    void Awake()
    {
        Init = this;
    }

    void Start()
    {
        SetSexIcon(UserDataHelper.Sex);
    }

    public void SetSexIcon(string sex)
    {
        // Any value other than "Woman", including null or empty, shows the man icon.
        SexIcon.Find("Man").gameObject.SetActive(sex != "Woman");
        SexIcon.Find("Woman").gameObject.SetActive(sex == "Woman");
    }

    /// <summary>
    /// 打开配砖页；LoadProduct.ProductId 已设置时选中该产品所在的分类，使配砖列表只显示该产品
    /// </summary>
    public void SelectPeiZhuan()
    {
        ProductWindow.SetActive(false);
        PeiZhuanWindow.SetActive(true);
        string Id = LoadProduct.ProductId;
        // With no chosen product, or one missing from the product table, the paving window opens
        // with the selection unchanged.
        if (Id == string.Empty || !GlobalClass.Products.ContainsKey(Id))
        {
            return;
        }
        MyTreeView Tree = LoadProduct.LoadProductObject.TreeViewMenu;
        // MyTreeView names each item after its data id, so the product's parent id finds its
        // category item at any depth.
        Transform Item = FindByName(Tree.transform, GlobalClass.Products[Id].ParentId);
        if (Item == null)
        {
            // Clearing the id makes later openings skip this lookup.
            LoadProduct.ProductId = string.Empty;
            UguiMessageBox.Show("Message", "The product is not available for paving");
            return;
        }
        // 先取消再选中，已选中的分类也会重新加载
        Toggle Tog = Item.GetComponent<Toggle>();
        // For a leaf, the false step only re-enables its toggle, and the true step selects it and
        // raises the tree's OnClick.
        Tog.isOn = false;
        Tog.isOn = true;
    }

    /// <summary>
    /// Depth-first search in child order that returns the first descendant with the name, or null
    /// when none matches.
    /// </summary>
    private static Transform FindByName(Transform Parent, string Name)
    {
        for (int i = 0; i < Parent.childCount; i++)
        {
            Transform Child = Parent.GetChild(i);
            Transform Found = Child.name == Name ? Child : FindByName(Child, Name);
            if (Found != null)
            {
                return Found;
            }
        }
        return null;
    }
}
