using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 打印产品: a form with the product's label texts and its price; print makes the label, keeps it in
/// the print list and opens the Bluetooth printing.
/// </summary>
public class PrintProductController : MonoBehaviour
{
    public Text NumberText;
    public Text BrandText;
    public Text SizeText;
    public InputField PriceInputField;
    public Button PrintButton;
    public Button CloseButton;
    private string Url;
    private string Number;
    private string Brand;
    private string Size;

    public static void Show(string url, string number, string brand, string size, string price)
    {
        GameObject go = Instantiate(Resources.Load("PrintProductController")) as GameObject;
        go.name = "PrintProductController";
        PrintProductController view = go.GetComponent<PrintProductController>();
        view.Url = url;
        view.Number = number;
        view.Brand = brand;
        view.Size = size;
        view.NumberText.text = "NO:" + number;
        view.BrandText.text = "Brand:" + brand;
        view.SizeText.text = "Size:" + size;
        view.PriceInputField.text = price ?? string.Empty;
    }

    void Awake()
    {
        PrintButton.onClick.AddListener(Print_Click);
        CloseButton.onClick.AddListener(Close_Click);
    }

    public void Print_Click()
    {
        CreatPrint.CreatProduct(Url, Number, Brand, Size, PriceInputField.text, (Texture2D texture) =>
        {
            // The label is kept, named by the product number, for the print list.
            File.WriteAllBytes(GlobalClass.GetUser_PrintPath() + "/" + Number + ".jpg", texture.EncodeToJPG(100));
            BlueToothPrintController.Show(texture);
            GameObject.Find("BlueToothPrintCanvas").GetComponent<BlueToothPrintController>().NumberInputField.text = "1";
        });
        Close_Click();
    }
    public void Close_Click()
    {
        Destroy(gameObject);
    }
}
