using UnityEngine;

/// <summary>
/// 树形菜单的一个节点（带 Toggle）
/// </summary>
public class MyTreeViewItem : MonoBehaviour
{
    public bool HaveChild;
    public MyTreeViewItemData Data;
}
