/*
 * Shows a list of captioned pictures one at a time in a copy of the uguiShowImageList prefab. Show
 * stores the list and displays the start index. Previous and Next step by one through ShowIndex,
 * which clamps the index, loads the sprite from the item's path and disables the button at either
 * end.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 图片列表: full-screen pictures with their captions, previous and next over the list.
/// </summary>
public class uguiShowImageList : MonoBehaviour
{
    public class ImageItem
    {
        internal string Caption;
        internal string Path;
        public ImageItem(string caption, string path)
        {
            Caption = caption;
            Path = path;
        }
    }

    public Image ShowImage;
    public Text CaptionText;
    public Text IndexText;
    public Button PreviousButton;
    public Button NextButton;
    public Button CloseButton;
    private ArrayList Images;
    private int Index;

    public static void Show(ArrayList images, int startIndex)
    {
        GameObject go = Instantiate(Resources.Load("uguiShowImageList")) as GameObject;
        go.name = "uguiShowImageList";
        uguiShowImageList view = go.GetComponent<uguiShowImageList>();
        view.Images = images;
        view.ShowIndex(startIndex);
    }

    void Awake()
    {
        PreviousButton.onClick.AddListener(Previous_Click);
        NextButton.onClick.AddListener(Next_Click);
        CloseButton.onClick.AddListener(Close_Click);
    }

    private void ShowIndex(int index)
    {
        // With 5 items, a start index of 7 is clamped to 4, shown as "5/5", and Next is disabled.
        Index = Mathf.Clamp(index, 0, Images.Count - 1);
        // Images must hold only ImageItem objects, because this cast fails on anything else.
        ImageItem item = (ImageItem)Images[Index];
        ShowImage.sprite = ImageTool.LoadSpritByPath(item.Path, false);
        CaptionText.text = item.Caption;
        IndexText.text = (Index + 1) + "/" + Images.Count;
        PreviousButton.interactable = Index > 0;
        NextButton.interactable = Index < Images.Count - 1;
    }

    public void Previous_Click()
    {
        if (Index > 0) ShowIndex(Index - 1);
    }
    public void Next_Click()
    {
        if (Index < Images.Count - 1) ShowIndex(Index + 1);
    }
    public void Close_Click()
    {
        Destroy(gameObject);
    }
}
