/*
 * Builds a toggle tree from flat id and parent-id records and indents each level. It keeps one
 * selected leaf and hides the children of parent toggles that are off. Initialize destroys the
 * previous items, creates new ones depth-first from the root id, selects the first leaf reached
 * through first children, then raises OnStart. User clicks raise OnClick. Changes the tree makes
 * itself set Silent, so the toggle listeners ignore them.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 树形菜单：节点为 Toggle，点击父节点展开/收起，点击叶节点选中
/// </summary>
public class MyTreeView : MonoBehaviour
{
    [Serializable]
    public class TreeViewEvent : UnityEvent<MyTreeView> { }
    /// <summary>
    /// Initialize 选中第一个叶节点后触发
    /// </summary>
    public TreeViewEvent OnStart = new TreeViewEvent();
    /// <summary>
    /// 点击节点后触发
    /// </summary>
    public TreeViewEvent OnClick = new TreeViewEvent();
    [NonSerialized] public MyTreeViewItem SelectItem;
    /// <summary>
    /// Id reached from the root through first children. It stays the root id when no record names
    /// the root as its parent.
    /// </summary>
    [NonSerialized] public string FristSelectItemId = string.Empty;
    public RectTransform Content;
    public GameObject ItemBase;
    public float Indent = 20;

    /// <summary>
    /// ItemsById maps a node id to its item. Children maps a parent id, the root id included, to
    /// its items in creation order.
    /// </summary>
    private readonly Dictionary<string, MyTreeViewItem> ItemsById = new Dictionary<string, MyTreeViewItem>();
    private readonly Dictionary<string, List<MyTreeViewItem>> Children = new Dictionary<string, List<MyTreeViewItem>>();
    private string RootId;
    private MyTreeViewItem SelectLeaf;
    /// <summary>
    /// True while SelectLeafItem sets toggles, so ItemValueChange ignores the events this causes.
    /// </summary>
    private bool Silent;

    public void Initialize(XmlNodeList nodes, string rootId)
    {
        List<MyTreeViewItemData> Datas = new List<MyTreeViewItemData>();
        foreach (XmlNode node in nodes)
        {
            // Every node must carry tid, parentid and title attributes.
            Datas.Add(new MyTreeViewItemData(node.Attributes["tid"].Value, node.Attributes["parentid"].Value, node.Attributes["title"].Value));
        }
        Initialize(Datas, rootId);
    }

    public void Initialize(List<MyTreeViewItemData> nodes, string rootId)
    {
        foreach (MyTreeViewItem Item in ItemsById.Values)
        {
            // Detaching takes old items out of Content at once, because Destroy completes only at
            // the end of the frame.
            Item.transform.SetParent(null, false);
            Destroy(Item.gameObject);
        }
        ItemsById.Clear();
        Children.Clear();
        SelectItem = SelectLeaf = null;
        RootId = rootId;
        ItemBase.SetActive(false);
        CreatItems(nodes, rootId, 0);

        // 沿第一个子节点找到第一个叶节点
        string Id = rootId;
        // For example, with root, then A, then A1, Id becomes A and then A1, the first leaf.
        while (Children.ContainsKey(Id))
        {
            Id = Children[Id][0].Data.Id;
        }
        FristSelectItemId = Id;
        // Skipped when the root has no children, so nothing is selected.
        if (ItemsById.ContainsKey(Id))
        {
            SelectLeafItem(ItemsById[Id]);
        }
        RefreshVisible();
        OnStart.Invoke(this);
    }

    private void CreatItems(List<MyTreeViewItemData> nodes, string parentId, int level)
    {
        foreach (MyTreeViewItemData Data in nodes)
        {
            // Skipping ids that already exist keeps the first of duplicate ids and stops a cycle
            // of parent ids from recursing forever.
            if (Data.ParentId != parentId || ItemsById.ContainsKey(Data.Id))
            {
                continue;
            }
            // ItemBase was deactivated above, so clones start hidden until RefreshVisible shows
            // them.
            GameObject Go = Instantiate(ItemBase) as GameObject;
            Go.name = Data.Id;
            Go.transform.SetParent(Content, false);
            MyTreeViewItem Item = Go.GetComponent<MyTreeViewItem>();
            if (Item == null)
            {
                Item = Go.AddComponent<MyTreeViewItem>();
            }
            Item.Data = Data;
            RectTransform Label = Go.transform.Find("Label").GetComponent<RectTransform>();
            Label.GetComponent<Text>().text = Data.Title;
            // Direct children of the root are level 0. A level-2 label therefore starts 40 units
            // in with Indent 20.
            Label.offsetMin = new Vector2(level * Indent, Label.offsetMin.y);
            Toggle Tog = Go.GetComponent<Toggle>();
            Tog.isOn = false;
            Tog.interactable = true;
            // The lambda captures this item, so each toggle reports itself.
            Tog.onValueChanged.AddListener((bool IsOn) => ItemValueChange(Item, IsOn));
            ItemsById.Add(Data.Id, Item);
            if (!Children.ContainsKey(parentId))
            {
                Children.Add(parentId, new List<MyTreeViewItem>());
            }
            Children[parentId].Add(Item);
            CreatItems(nodes, Data.Id, level + 1);
            // Set after the recursion, once this item's own children exist.
            Item.HaveChild = Children.ContainsKey(Data.Id);
        }
    }

    private void ItemValueChange(MyTreeViewItem Item, bool IsOn)
    {
        if (Silent)
        {
            return;
        }
        // A parent's toggle acts as expand or collapse. The parent becomes SelectItem while the
        // selected leaf stays as it is.
        if (Item.HaveChild)
        {
            // 父节点：Toggle 状态即展开状态
            SelectItem = Item;
            RefreshVisible();
            OnClick.Invoke(this);
        }
        else if (IsOn)
        {
            SelectLeafItem(Item);
            RefreshVisible();
            OnClick.Invoke(this);
        }
        else
        {
            // A leaf turned off from outside becomes clickable again. SelectLeaf still points to
            // it.
            Item.GetComponent<Toggle>().interactable = true;
        }
    }

    /// <summary>
    /// 选中叶节点：取消上一个叶节点，展开其所有父节点
    /// </summary>
    private void SelectLeafItem(MyTreeViewItem Item)
    {
        Silent = true;
        // The previous leaf is turned off and made clickable again. Selecting the same leaf again
        // skips this.
        if (SelectLeaf != null && SelectLeaf != Item)
        {
            SelectLeaf.GetComponent<Toggle>().isOn = false;
            SelectLeaf.GetComponent<Toggle>().interactable = true;
        }
        Toggle Tog = Item.GetComponent<Toggle>();
        Tog.isOn = true;
        // The selected leaf cannot be clicked off by the user.
        Tog.interactable = false;
        // Walks up parent ids until one is not an item, such as the root, and turns each ancestor
        // on so the leaf will be visible.
        for (string Pid = Item.Data.ParentId; ItemsById.ContainsKey(Pid); Pid = ItemsById[Pid].Data.ParentId)
        {
            ItemsById[Pid].GetComponent<Toggle>().isOn = true;
        }
        Silent = false;
        SelectLeaf = SelectItem = Item;
    }

    private void RefreshVisible()
    {
        // With nothing under the root there is nothing to show.
        if (Children.ContainsKey(RootId))
        {
            ShowChildren(RootId, true);
        }
    }

    private void ShowChildren(string parentId, bool visible)
    {
        foreach (MyTreeViewItem Item in Children[parentId])
        {
            Item.gameObject.SetActive(visible);
            if (Item.HaveChild)
            {
                // A child list shows only when its parent is visible and toggled on. Hidden
                // branches pass false all the way down.
                ShowChildren(Item.Data.Id, visible && Item.GetComponent<Toggle>().isOn);
            }
        }
    }
}
