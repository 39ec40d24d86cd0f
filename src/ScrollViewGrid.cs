/*
 * Each frame, lays out the active children of the ScrollRect's content as a grid from the
 * top-left. Every cell takes the size of the first child. The content is then resized along the
 * scroll axis to fit the rows or columns used.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 启用时把 ScrollRect 内容的子对象排成网格（纵向滚动按列数换行，横向滚动按行数换列）
/// </summary>
public class ScrollViewGrid : MonoBehaviour
{
    public Vector2 Spacing = new Vector2(10, 10);
    private ScrollRect Scroll;

    void Awake()
    {
        Scroll = GetComponent<ScrollRect>();
    }

    void Update()
    {
        RectTransform Content = Scroll.content;
        if (Content == null || Content.childCount == 0)
        {
            return;
        }
        Vector2 Cell = Content.GetChild(0).GetComponent<RectTransform>().sizeDelta;
        Vector2 Step = new Vector2(Mathf.Max(1, Cell.x + Spacing.x), Mathf.Max(1, Cell.y + Spacing.y));
        Rect View = GetComponent<RectTransform>().rect;
        // Only a ScrollRect that scrolls horizontally and not vertically is laid out in columns;
        // every other setting fills rows.
        bool Horizontal = Scroll.horizontal && !Scroll.vertical;
        // This counts how many cells fit across the view. A 500-wide view with 100-wide cells and
        // spacing 10 gives floor(510 / 110) = 4.
        int Lines = Horizontal ? Mathf.FloorToInt((View.height + Spacing.y) / Step.y) : Mathf.FloorToInt((View.width + Spacing.x) / Step.x);
        Lines = Mathf.Max(1, Lines);
        int n = 0;
        for (int i = 0; i < Content.childCount; i++)
        {
            RectTransform Child = Content.GetChild(i).GetComponent<RectTransform>();
            if (!Child.gameObject.activeSelf)
            {
                continue;
            }
            // Vertical layouts fill each row left to right, and horizontal ones fill each column
            // top to bottom.
            int Column = Horizontal ? n / Lines : n % Lines;
            int Row = Horizontal ? n % Lines : n / Lines;
            Child.anchorMin = Child.anchorMax = Child.pivot = new Vector2(0, 1);
            Child.anchoredPosition = new Vector2(Column * Step.x, -Row * Step.y);
            n++;
        }
        // The count of lines is rounded up, so 9 items at 4 per row give 3 rows, and the height is
        // 3 * Step.y minus one spacing.
        int Count = Mathf.Max(1, (n + Lines - 1) / Lines);
        if (Horizontal)
        {
            Content.sizeDelta = new Vector2(Count * Step.x - Spacing.x, Content.sizeDelta.y);
        }
        else
        {
            Content.sizeDelta = new Vector2(Content.sizeDelta.x, Count * Step.y - Spacing.y);
        }
    }
}
