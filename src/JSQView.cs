using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 计算器: tiles needed for a room; room sizes in m, tile sizes in mm.
/// </summary>
public class JSQView : MonoBehaviour
{
    public InputField RoomLengthInputField;
    public InputField RoomWidthInputField;
    public InputField TileLengthInputField;
    public InputField TileWidthInputField;
    public Text ResultText;
    public Button CalculateButton;
    public Button CloseButton;

    public static void Show()
    {
        GameObject go = Instantiate(Resources.Load("JSQView")) as GameObject;
        go.name = "JSQView";
        go.GetComponent<JSQView>().ResultText.text = string.Empty;
    }

    void Awake()
    {
        CalculateButton.onClick.AddListener(Calculate_Click);
        CloseButton.onClick.AddListener(Close_Click);
    }

    public void Calculate_Click()
    {
        double roomLength = GetValue(RoomLengthInputField), roomWidth = GetValue(RoomWidthInputField);
        double tileLength = GetValue(TileLengthInputField), tileWidth = GetValue(TileWidthInputField);
        if (roomLength <= 0 || roomWidth <= 0 || tileLength <= 0 || tileWidth <= 0)
        {
            ResultText.text = string.Empty;
            UguiMessageBox.Show("Message", "Please enter the length and width of the room and of the tile");
            return;
        }
        // Room area in mm² over tile area, rounded up; the small margin keeps exact fits exact.
        double tiles = roomLength * 1000 * roomWidth * 1000 / (tileLength * tileWidth);
        ResultText.text = "Tiles needed: " + System.Math.Ceiling(tiles - 1e-9);
    }
    /// <summary>
    /// The field's number, 0 when it is empty or not a number.
    /// </summary>
    private double GetValue(InputField field)
    {
        double value;
        return double.TryParse(field.text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value) ? value : 0;
    }

    public void Close_Click()
    {
        Destroy(gameObject);
    }
}
