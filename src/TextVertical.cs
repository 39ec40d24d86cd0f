using UnityEngine;
using UnityEngine.UI;

public class TextVertical : MonoBehaviour
{
    void Start()
    {
        SetVerticalText(GetComponent<Text>().text);
    }

    public void SetVerticalText(string text)
    {
        string viewText = string.Empty;

        // Every character but the last gets a trailing newline, so "AB" becomes "A\nB"; empty text
        // stays empty.
        for (int i = 0; i < text.Length; i++)
        {
            if (i != (text.Length -1))
            {
                viewText += (text.Substring(i, 1) + "\n");
            }
            else
            {
                viewText += (text.Substring(i, 1));
            }
        }

        // Passing the already stacked text again splits it once more, so newlines land between the
        // earlier newlines too.
        GetComponent<Text>().text = viewText;
    }
}
