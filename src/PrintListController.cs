/*
 * Lists the .jpg labels in the user's print folder, sorted by path, as rows cloned from a hidden
 * template. Each row is named by its file name without extension, and Print_Click and Delete_Click
 * rebuild the file path from that name. Printing opens the Bluetooth print view with the row's
 * copy count. Deleting removes the file and the row and refreshes the empty-list message.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 打印列表: the stored labels, one PrintItem row each (picture, name, copies); a row prints through
/// the Bluetooth printing or is deleted.
/// </summary>
public class PrintListController : MonoBehaviour
{
    public GameObject ItemBase;
    public RectTransform List;
    public Text MessageText;
    public Button CloseButton;

    public static void Show()
    {
        GameObject go = Instantiate(Resources.Load("PrintListController")) as GameObject;
        go.name = "PrintListController";
        PrintListController view = go.GetComponent<PrintListController>();
        string[] files = Directory.GetFiles(GlobalClass.GetUser_PrintPath(), "*.jpg");
        System.Array.Sort(files);
        foreach (string file in files)
        {
            view.CreatItem(file);
        }
        view.UpdateMessage();
    }

    void Awake()
    {
        // The template stays hidden, so its clones also start inactive and CreatItem activates
        // each one.
        ItemBase.SetActive(false);
        CloseButton.onClick.AddListener(Close_Click);
    }

    private void CreatItem(string file)
    {
        GameObject item = Instantiate(ItemBase) as GameObject;
        // For example, "A01.jpg" gives the row "A01". Print_Click and Delete_Click rebuild the
        // path from this name, so it must stay unchanged.
        item.name = Path.GetFileNameWithoutExtension(file);
        item.transform.SetParent(List, false);
        item.SetActive(true);
        item.transform.Find("NameText").GetComponent<Text>().text = item.name;
        item.transform.Find("PrintImage").GetComponent<Image>().sprite = ImageTool.LoadSpritByPath(file, false);
        PrintItem printItem = item.GetComponent<PrintItem>();
        // PrintItem tells its buttons apart by their names "Add" and "Minus" (its MinusBtn).
        Button add = item.transform.Find("Add").GetComponent<Button>();
        // Each row starts at one copy with minus disabled, the same rule the print view applies
        // below.
        printItem.MinusBtn.interactable = false;
        printItem.NumberInputField.text = "1";
        add.onClick.AddListener(() => printItem.NumberChange(add));
        printItem.MinusBtn.onClick.AddListener(() => printItem.NumberChange(printItem.MinusBtn));
        // The edited text passed in is ignored, because the handler reads the field itself.
        printItem.NumberInputField.onEndEdit.AddListener((string text) => printItem.NumberInputFieldEdit(printItem.NumberInputField));
        item.transform.Find("PrintBtn").GetComponent<Button>().onClick.AddListener(() => Print_Click(item));
        item.transform.Find("DeleteBtn").GetComponent<Button>().onClick.AddListener(() => Delete_Click(item));
    }
    private void UpdateMessage()
    {
        MessageText.text = List.childCount == 0 ? "No print labels yet" : string.Empty;
    }

    /// <summary>
    /// Prints the row's label with the row's number of copies.
    /// </summary>
    public void Print_Click(GameObject Item)
    {
        // LoadTexture2DByPath returns null if the file no longer exists.
        Texture2D texture = ImageTool.LoadTexture2DByPath(GlobalClass.GetUser_PrintPath() + "/" + Item.name + ".jpg");
        BlueToothPrintController.Show(texture);
        BlueToothPrintController printController = GameObject.Find("BlueToothPrintCanvas").GetComponent<BlueToothPrintController>();
        printController.NumberInputField.text = Item.GetComponent<PrintItem>().NumberInputField.text;
        // Minus is enabled unless the copied count is exactly "1".
        printController.MinusBtn.interactable = printController.NumberInputField.text != "1";
    }
    public void Delete_Click(GameObject Item)
    {
        File.Delete(GlobalClass.GetUser_PrintPath() + "/" + Item.name + ".jpg");
        // Detached first, so the count below no longer includes the row (Destroy is deferred).
        Item.transform.SetParent(null);
        Destroy(Item);
        UpdateMessage();
    }
    public void Close_Click()
    {
        Destroy(gameObject);
    }
}
