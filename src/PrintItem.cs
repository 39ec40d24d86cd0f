/*
 * Keeps a copy-count input field at 1 or more, stepping it with Add and Minus buttons and enabling
 * Minus only while the count exceeds 1, with the same count logic as BlueToothPrintController.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrintItem : MonoBehaviour
{
    public InputField NumberInputField;
    public Button MinusBtn;
    public void NumberChange(Button Btn)
    {
        if (NumberInputField.text != string.Empty)
        {
            // Buttons are told apart by GameObject name; empty text is left unchanged.
            int number = int.Parse(NumberInputField.text);
            switch (Btn.name)
            {
                case "Add": number++; break;
                case "Minus": if (number > 1) { number--; }; break;
            }
            MinusBtn.interactable = number > 1;
            NumberInputField.text = number.ToString();
        }
    }
    public void NumberInputFieldEdit(InputField IField)
    {
        // Empty, non-numeric, zero or negative text is reset to 1; Minus is enabled only above 1.
        int number;
        if (!int.TryParse(IField.text, out number) || number < 1)
        {
            IField.text = "1";
            MinusBtn.interactable = false;
        }
        else
        {
            MinusBtn.interactable = number > 1;
        }
    }
}
