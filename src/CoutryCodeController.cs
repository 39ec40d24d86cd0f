/*
 * Opens a country-code picker from Resources and adds one button row per CoutryCodes entry, each
 * copied from the hidden ItemBase template. Clicking a row writes either its full label or just
 * "+code" into the target Text, then destroys the picker.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 国家代码选择: picking a country writes its label ("China +86") into the Text.
/// </summary>
public class CoutryCodeController : MonoBehaviour
{
    private static readonly string[] CoutryCodes = { "China +86", "Hong Kong +852", "Macao +853", "Taiwan +886", "United States +1", "United Kingdom +44", "Japan +81", "Korea +82", "Singapore +65", "Australia +61" };

    public GameObject ItemBase;
    public RectTransform List;
    public Button CloseButton;
    private Text Target;
    /// <summary>
    /// true writes the whole label, false only "+code".
    /// </summary>
    private bool FullLabel;

    public static void OpenCoutryCode(Text target, bool fullLabel)
    {
        GameObject go = Instantiate(Resources.Load("CoutryCodeController")) as GameObject;
        go.name = "CoutryCodeController";
        CoutryCodeController view = go.GetComponent<CoutryCodeController>();
        view.Target = target;
        view.FullLabel = fullLabel;
        foreach (string label in CoutryCodes)
        {
            GameObject item = Instantiate(view.ItemBase) as GameObject;
            // Rows are named by the code, e.g. "86".
            item.name = label.Split('+')[1];
            item.transform.SetParent(view.List, false);
            // The copies come from a template that Awake has hidden, so each must be switched on.
            item.SetActive(true);
            item.transform.Find("Text").GetComponent<Text>().text = label;
            item.GetComponent<Button>().onClick.AddListener(() => view.Item_Click(item));
        }
    }

    void Awake()
    {
        // Hides the template so that only the added rows show in the list.
        ItemBase.SetActive(false);
        CloseButton.onClick.AddListener(Close_Click);
    }

    public void Item_Click(GameObject Item)
    {
        // Example: for the row "Hong Kong +852" the name is "852", so with FullLabel false the
        // Text becomes "+852". With FullLabel true it gets the row's shown label.
        Target.text = FullLabel ? Item.transform.Find("Text").GetComponent<Text>().text : "+" + Item.name;
        Close_Click();
    }
    public void Close_Click()
    {
        Destroy(gameObject);
    }
}
